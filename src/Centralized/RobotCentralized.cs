/*
 * Unity component for one robot in the centralized setup; every Unity callback and IRobot method
 * passes this object to the static RobotMethods helpers, which read and write the properties
 * below. Start places the robot at initialNode, FixedUpdate moves it toward currentAction, and a
 * trigger contact raises the shared collision flag on the simulation manager.
 */
using Common.Robot;
using Common.Scripts;
using Common.SimulationManager;
using UnityEngine;

namespace Centralized
{
    public class RobotCentralized : MonoBehaviour, IRobot
    {
        public ISimulationManager simulationManager { get; set; }
        public Common.Scripts.Node goalNode { get; set; }
        public Common.Scripts.Node initialNode { get; set; }
        public Common.Scripts.Node previousAction { get; set; }
        public Common.Scripts.Node currentAction { get; set; }
        
        public bool isAtGoalNode { get; set; }


        void Start()
        {
            RobotMethods.InitializeRobotAtStart(this);
        }
        
        public MonoBehaviour GetMonoBehaviour()
        {
            return this;
        }

        void FixedUpdate()
        {
            RobotMethods.UpdatePosition(this);
        }

        /// <summary>
        /// Any trigger contact counts, whatever the other collider is; once the flag is set, this
        /// robot and the manager both stop stepping.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            RobotMethods.CollisionEvent(this);
        }
        
        public void AssignGoalNode(Common.Scripts.Node node)
        {
            RobotMethods.AssignGoalNode(this, node);
        }
        
        public bool IsAtGoalNode()
        {
            return RobotMethods.RobotAtGoalNode(this);
        }
        
        public void ActionReceived(Common.Scripts.Node newAction)
        {
            RobotMethods.ActionReceived(this, newAction);
        }
    }
}
