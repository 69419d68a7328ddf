/*
 * Drives the decentralized variant. On Awake it builds the warehouse with RobotDecentralized
 * robots without acting as decision maker, since each robot is its own agent. On every physics
 * tick it advances a counter in step with the robots; every TimeRobotPerTile units it records one
 * statistics sample and ends the run once all robots stand at their goals. Side-channel and
 * ML-Agents callbacks reach it through the ISimulationManager members, which forward to
 * SimulationManagerMethods.
 */
using System.Collections.Generic;
using UnityEngine;
using Common.Robot;
using Common.Warehouse;
using Common.Scripts;
using Common.SideChannels;
using Common.SimulationManager;
using DefaultNamespace;

namespace Decentralized
{
    public class SimulationManagerDecentralized : MonoBehaviour, ISimulationManager
    {
        public string warehouseConfigFile { get; set; }
        public string statsDirectory { get; set; }
        public string errorMessageCanvas { get; set; }
        public WarehouseParameters parameters { get; set; }
        /// <summary>
        /// Stays true until FirstActionReceived clears it.
        /// </summary>
        public bool simulationWaitingForFirstAction { get; set; } = true;
        public Dictionary<Position, Color> goalNodesColors { get; set; }
        public int[] robotIds { get; set; }
        public Dictionary<int, GameObject> robotGameObjects { get; set; }
        public bool collisions { get; set; }
        public bool simulationDone { get; set; }
        public EnvSideChannel envChannel { get; set; }
        public Statistics stats { get; set; }

        [SerializeField]
        private GameObject robotPrefab;

        private int counter;
        private int timeStep;

        private void Awake()
        {
            SimulationManagerMethods.SetUpWarehouse<RobotDecentralized>(this, robotPrefab, false);
        }

        private void FixedUpdate()
        {
            if (!simulationDone && !collisions)
            {
                // Adds 20 per physics step, the same amount the robots add, so time steps line up
                // with robot decisions; it stops growing once the run is done or a collision
                // occurs.
                counter += 20;
            }

            if (counter >= parameters.TimeRobotPerTile)
            {
                // The sample is taken before timeStep advances, so the first sample is recorded as
                // step 0.
                UpdateStatistics(timeStep); 
                if (AllRobotsAtGoalNode())
                {
                    SimulationManagerMethods.StopSimulation(this);
                }

                counter = 0;
                timeStep++;  
            }
        }
    
        public MonoBehaviour GetMonoBehaviour()
        {
            return this;
        }

        private void OnGUI()
        {
            if (collisions)
            {
                SimulationManagerMethods.ShowCollisionMessage(this);
            }
        }
        public void AssignGoalNode(int robotID, Node node)
        {
            SimulationManagerMethods.AssignGoalNode<RobotDecentralized>(this, robotID, node);
        }

        public void AlgorithmAssignsGoalNode(int robotID, Node node)
        {
            SimulationManagerMethods.AlgorithmAssignsGoalNode<RobotDecentralized>(this, robotID, node);
        }

        public void FirstActionReceived()
        {
            SimulationManagerMethods.FirstActionReceived<RobotDecentralized>(this);
        }

        public bool AllRobotsAtGoalNode()
        {
            return SimulationManagerMethods.AllRobotsAtGoalNode<RobotDecentralized>(this);
        }

        public void UpdateStatistics(int timeStep)
        {
            SimulationManagerMethods.UpdateStatistics<RobotDecentralized>(this, timeStep);
        }

        public void OnErrorDuringSimulation(string message)
        {
            SimulationManagerMethods.OnError(this, message, false);
        }
    }
}
