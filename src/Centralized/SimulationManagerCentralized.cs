/*
 * Drives the centralized simulation as one ML-Agents Agent that decides for the whole warehouse.
 * Awake builds the warehouse and robots, and FixedUpdate runs a fixed-interval clock. Each time
 * TimeRobotPerTile has elapsed, it records statistics and then either stops the run or requests a
 * decision. The requested decision comes back through CollectObservations and OnActionReceived.
 * Almost all the work is passed to the generic SimulationManagerMethods helpers, typed with
 * RobotCentralized.
 */
using System.Collections.Generic;
using Common.Robot;
using Common.Scripts;
using Common.SideChannels;
using Common.SimulationManager;
using Common.Warehouse;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Centralized
{
    public class SimulationManagerCentralized : Agent, ISimulationManager
    {
        /// <summary>
        /// Starts true, so the first action that arrives can trigger the one-time
        /// FirstActionReceived setup.
        /// </summary>
        public bool simulationWaitingForFirstAction { get; set; } = true;

        /// <summary>
        /// counter gains 20 per physics step and is compared with TimeRobotPerTile, which
        /// UpdatePosition divides by 1000, so it reads as milliseconds; timeStep counts completed
        /// decision rounds.
        /// </summary>
        private int counter;
        private int timeStep;

        [SerializeField] 
        private GameObject robotPrefab;

        public string warehouseConfigFile { get; set; }
        
        public string statsDirectory { get; set; }
        
        public string errorMessageCanvas { get; set; }
        
        public WarehouseParameters parameters { get; set; }
        
        public Dictionary<Position, Color> goalNodesColors { get; set; }
        
        public int[] robotIds { get; set; }
        
        public Dictionary<int, GameObject> robotGameObjects { get; set; }
        
        public bool collisions { get; set; }
        
        public bool simulationDone { get; set; }
        
        public EnvSideChannel envChannel { get; set; }
        
        public Statistics stats { get; set; }

        void Awake()
        {
            // Runs in Awake so the warehouse and the robot objects exist before any robot's Start
            // places itself.
            SimulationManagerMethods.SetUpWarehouse<RobotCentralized>(this, robotPrefab, true);
        }

        public void FixedUpdate()
        {
            // Once a collision or the finish flag is set, the clock freezes and no further
            // decisions are requested.
            if (!simulationDone && !collisions)
            {
                counter += 20;

                // With TimeRobotPerTile 500, counter reaches 500 on the 25th step, giving one
                // decision per tile crossing. Without an ML-Agents communicator connection the
                // counter keeps growing and nothing fires.
                if (counter >= parameters.TimeRobotPerTile && Academy.Instance.IsCommunicatorOn)
                {
                    // Statistics are recorded before the goal check, so the final round is also
                    // counted.
                    UpdateStatistics(timeStep);

                    if (AllRobotsAtGoalNode())
                    {
                        SimulationManagerMethods.StopSimulation(this);
                    }
                    else
                    {
                        // Asks ML-Agents for an action; observations and the resulting actions
                        // reach the two overrides below.
                        RequestDecision();
                    }

                    // The reset happens only inside this branch, so the next interval starts
                    // counting from zero.
                    counter = 0;
                    timeStep++;
                }
            }
        }

        public MonoBehaviour GetMonoBehaviour()
        {
            return this;
        }

        void OnGUI()
        {
            if (collisions)
            {
                SimulationManagerMethods.ShowCollisionMessage(this);
            }
        }

        public override void CollectObservations(VectorSensor sensor)
        {
            SimulationManagerMethods.CollectObservations<RobotCentralized>(this, sensor);
        }

        public override void OnActionReceived(ActionBuffers actionBuffers)
        {
            SimulationManagerMethods.OnActionReceived<RobotCentralized>(this, actionBuffers);
        }

        public void AssignGoalNode(int robotID, Common.Scripts.Node node)
        {
            SimulationManagerMethods.AssignGoalNode<RobotCentralized>(this, robotID, node);
        }

        public void AlgorithmAssignsGoalNode(int robotID, Common.Scripts.Node node)
        {
            SimulationManagerMethods.AlgorithmAssignsGoalNode<RobotCentralized>(this, robotID, node);
        }

        public void FirstActionReceived()
        {
            SimulationManagerMethods.FirstActionReceived<RobotCentralized>(this);
        }

        public bool AllRobotsAtGoalNode()
        {
            return SimulationManagerMethods.AllRobotsAtGoalNode<RobotCentralized>(this);
        }

        public void UpdateStatistics(int timeStep)
        {
            SimulationManagerMethods.UpdateStatistics<RobotCentralized>(this, timeStep);
        }

        public void OnErrorDuringSimulation(string message)
        {
            SimulationManagerMethods.OnError(this, message, false);
        }
    }
}
