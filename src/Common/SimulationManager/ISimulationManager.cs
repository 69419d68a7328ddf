/*
 * Shared state and operations of a simulation manager, used by robots, the floor, tiles and the UI
 * canvas. A robot reads parameters for timing, goalNodesColors for its tint, and collisions and
 * simulationDone to decide whether to move. It writes collisions on contact and calls
 * FirstActionReceived and OnErrorDuringSimulation.
 */
using System.Collections.Generic;
using Common.Scripts;
using Common.SideChannels;
using Common.Warehouse;
using UnityEngine;

namespace Common.SimulationManager
{
    public interface ISimulationManager
    {
        public WarehouseParameters parameters { get; set; }
        
        public string warehouseConfigFile { get; set; }
        
        public string statsDirectory { get; set; }
        
        public string errorMessageCanvas { get; set; }
        
        public int[] robotIds { get; set; }
        
        /// <summary>
        /// Keyed by value-equal Position, so lookups work with new instances.
        /// </summary>
        public Dictionary<Position, Color> goalNodesColors { get; set; }
        
        public Dictionary<int, GameObject> robotGameObjects { get; set; }
        
        /// <summary>
        /// Set by any robot's trigger contact; while true, robots stop moving and the manager stops
        /// requesting decisions.
        /// </summary>
        public bool collisions { get; set; }
        
        /// <summary>
        /// While true, robots stop moving and the manager stops requesting decisions.
        /// </summary>
        public bool simulationDone { get; set; }

        // True only if the simulation is waiting for first action. After receiving first action this must be false.
        public bool simulationWaitingForFirstAction { get; set; }
        
        public EnvSideChannel envChannel { get; set; }
        
        public Statistics stats { get; set; }

        public MonoBehaviour GetMonoBehaviour();

        public void AssignGoalNode(int robotID, Scripts.Node node);

        public void AlgorithmAssignsGoalNode(int robotID, Scripts.Node node);

        public void FirstActionReceived();

        public bool AllRobotsAtGoalNode();

        /// <summary>
        /// timeStep is the index of the decision round being recorded.
        /// </summary>
        public void UpdateStatistics(int timeStep);

        public void OnErrorDuringSimulation(string message);
    }
}
