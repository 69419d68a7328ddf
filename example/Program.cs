using System;
using System.IO;
using Example;
using Unity.MLAgents;
using UnityEngine;

// The host's part, in place of the engine and the Python algorithm: it loads the scene, connects a
// peer that plays the plan file, runs the simulation and prints where the robots stand.
if (args.Length != 3 || (args[0] != "centralized" && args[0] != "decentralized"))
{
    Console.Error.WriteLine("usage: <centralized|decentralized> <StreamingAssets folder> <plan file>");
    return 1;
}

const int maxSteps = 10000;
Application.streamingAssetsPath = Path.GetFullPath(args[1]);
Time.fixedDeltaTime = 0.02f;
Academy.Instance.Connect(new PlanPeer(args[2]));

var scene = WarehouseScene.Load(args[0] == "centralized");
scene.Run(maxSteps);
foreach (var place in scene.RobotPlaces())
{
    Console.WriteLine(place);
}
return 0;
