using Common.Scripts;
using Common.SimulationManager;
using UnityEngine;

namespace Common.Robot
{
    /// <summary>
    /// Node values passed through here are a grid cell plus a heading in degrees.
    /// </summary>
    public interface IRobot
    {
        // Reference to the simulation manager that controls the simulation.
        public ISimulationManager simulationManager { get; set; }
        // The node where the robot starts.
        public Scripts.Node initialNode { get; set; }
        // The current target node for the robot.
        public Scripts.Node goalNode { get; set; }
        // The previous action of the robot
        public Scripts.Node previousAction { get; set; }
        // The current action of the robot
        public Scripts.Node currentAction { get; set; }
        // Boolean value if the robot is at the goal state or not
        public bool isAtGoalNode { get; set; }

        /// <summary>
        /// Gives shared helpers access to the robot's transform and GameObject.
        /// </summary>
        public MonoBehaviour GetMonoBehaviour();
        public void AssignGoalNode(Scripts.Node node);
        /// <summary>
        /// True only when the latest action equals goalNode in both cell and heading.
        /// </summary>
        public bool IsAtGoalNode();
        /**
         * Every time the Brain/Algorithm passes a node with row and column,
         * the robot takes it as its new action.
         */
        public void ActionReceived(Scripts.Node newAction);
    }
}
