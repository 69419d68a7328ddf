using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Centralized;
using Common.Scripts;
using Common.SimulationManager;
using Decentralized;
using DefaultNamespace;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The scene the engine would load, built from plain placeholders (no art): the simulation
    /// manager with the robot prefab, the floor with the tile prefab, the camera and the canvas
    /// text, their serialized fields set as the scene sets them.
    /// </summary>
    public class WarehouseScene
    {
        public ISimulationManager Manager { get; private set; }
        public GameObject Floor { get; private set; }
        public Camera Camera { get; private set; }
        public Text Canvas { get; private set; }

        /// <summary>Builds and loads the scene; the scripts wake (Awake) as it loads.</summary>
        public static WarehouseScene Load(bool centralized)
        {
            var robotPrefab = new GameObject("Robot");
            if (centralized)
            {
                robotPrefab.AddComponent<RobotCentralized>();
            }
            else
            {
                robotPrefab.AddComponent<RobotDecentralized>();
            }
            var agent = Child(robotPrefab, Constants.ROBOT_AGENT);
            Child(agent, Constants.ROBOT_AGENTCUBE_BLUE).AddComponent<Renderer>();

            var tilePrefab = new GameObject("Tile");
            tilePrefab.AddComponent<Tile>();
            tilePrefab.AddComponent<Renderer>();
            tilePrefab.AddComponent<BoxCollider>().enabled = false;
            foreach (var part in new[] { Constants.TILE_ARROW_1, Constants.TILE_ARROW_2, Constants.TILE_1, Constants.TILE_2 })
            {
                Child(tilePrefab, part).AddComponent<Renderer>();
            }

            var managerObject = new GameObject("SimulationManager");
            MonoBehaviour manager;
            if (centralized)
            {
                managerObject.AddComponent<BehaviorParameters>();
                manager = managerObject.AddComponent<SimulationManagerCentralized>();
            }
            else
            {
                manager = managerObject.AddComponent<SimulationManagerDecentralized>();
            }
            SetField(manager, "robotPrefab", robotPrefab);

            var cameraObject = new GameObject("Main Camera");
            var camera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<CameraMoveScript>();

            var floorObject = new GameObject("Floor");
            var floor = floorObject.AddComponent<Floor>();
            SetField(floor, "tileEastArrow", tilePrefab);
            SetField(floor, "mainCamera", camera);
            SetField(floor, "SimulationController", manager);

            var canvasObject = new GameObject("Text");
            var canvas = canvasObject.AddComponent<Text>();
            SetField(canvasObject.AddComponent<CanvasScript>(), "SimulationController", manager);

            SceneLoop.Load(managerObject, floorObject, cameraObject, canvasObject);
            return new WarehouseScene { Manager = (ISimulationManager)manager, Floor = floorObject, Camera = camera, Canvas = canvas };
        }

        /// <summary>
        /// Runs fixed steps until the simulation is done, a collision, or the step cap, printing
        /// the canvas text whenever it changes.
        /// </summary>
        public void Run(int maxSteps)
        {
            string shown = null;
            for (var step = 0; step < maxSteps; step++)
            {
                SceneLoop.Step();
                if (Canvas.text != shown)
                {
                    shown = Canvas.text;
                    Console.WriteLine("Canvas: " + shown);
                }
                if (Manager.simulationDone || Manager.collisions)
                {
                    break;
                }
            }
        }

        /// <summary>Each robot's cell and heading, as it stands; none when the setup failed.</summary>
        public string[] RobotPlaces() => (Manager.robotGameObjects ?? new Dictionary<int, GameObject>()).Select(robot =>
        {
            var place = robot.Value.transform.position / Constants.SIZE_TILE;
            return $"Robot {robot.Key}: cell ({Math.Round(place.x)}, {Math.Round(place.z)}), heading {Math.Round(robot.Value.transform.eulerAngles.y) % 360}";
        }).ToArray();

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static void SetField(object script, string field, object value) =>
            script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);
    }
}
