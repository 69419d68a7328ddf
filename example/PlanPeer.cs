using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Scripts;
using DefaultNamespace;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.MLAgents;
using Unity.MLAgents.SideChannels;

namespace Example
{
    /// <summary>
    /// Plays the algorithm's part (the Python side in the real setup) from a plan file: it sends
    /// the plan's goals once it has the warehouse, and answers each decision with the plan's next
    /// nodes, repeating the last step once the plan is over.
    /// </summary>
    public class PlanPeer : IPeer
    {
        private class Plan
        {
            /// <summary>Goal of robot i, sent for RobotIDs[i]; none when the goals are preset.</summary>
            public Node[] Goals { get; set; } = Array.Empty<Node>();

            /// <summary>One node a robot per step, robots in the warehouse's order.</summary>
            public Node[][] Steps { get; set; }
        }

        private readonly Plan plan;
        private readonly List<(Guid, OutgoingMessage)> toSend = new List<(Guid, OutgoingMessage)>();
        private readonly Dictionary<int, int> decisionsTaken = new Dictionary<int, int>();
        private int[] robotIds;

        public PlanPeer(string planFile)
        {
            plan = JsonConvert.DeserializeObject<Plan>(File.ReadAllText(planFile));
        }

        public void OnMessage(Guid channelId, IncomingMessage message)
        {
            var warehouse = message.ReadString();
            Console.WriteLine("Warehouse received: " + warehouse);
            robotIds = JObject.Parse(warehouse)["RobotIDs"].ToObject<int[]>();
            for (var robot = 0; robot < plan.Goals.Length; robot++)
            {
                var assignment = new OutgoingMessage();
                assignment.WriteString(JsonConvert.SerializeObject(new { RobotID = robotIds[robot], GoalNode = plan.Goals[robot] }));
                toSend.Add((channelId, assignment));
            }
        }

        public IEnumerable<(Guid channelId, OutgoingMessage message)> TakeMessages()
        {
            var messages = toSend.ToList();
            toSend.Clear();
            return messages;
        }

        /// <summary>
        /// The observations hold (ID, row, column, degrees) for each robot the agent decides for:
        /// every robot when centralized, the asking robot when decentralized. The answer has the
        /// same layout, with each robot's next node from the plan.
        /// </summary>
        public int[] Decide(IReadOnlyList<int> observations)
        {
            var actions = new List<int>();
            for (var i = 0; i < observations.Count; i += Constants.OBSERVATION_SIZE)
            {
                var id = observations[i];
                decisionsTaken.TryGetValue(id, out var taken);
                decisionsTaken[id] = taken + 1;
                var node = plan.Steps[Math.Min(taken, plan.Steps.Length - 1)][Array.IndexOf(robotIds, id)];
                actions.AddRange(new[] { id, node.GridPosition.Row, node.GridPosition.Column, node.Degrees });
            }
            return actions.ToArray();
        }
    }
}
