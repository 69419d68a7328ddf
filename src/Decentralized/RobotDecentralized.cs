/*
 * Acts as one ML-Agents agent per robot, each requesting its own decision on a fixed tick. Every
 * callback's work is delegated to RobotMethods with this robot as the argument. The manager, goal,
 * nodes and at-goal flag are properties that the simulation manager and those methods read and
 * set.
 */
using UnityEngine;
using Unity.MLAgents;
using Common.Robot;
using Common.Scripts;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Common.SimulationManager;

namespace Decentralized
{
    public class RobotDecentralized : Agent, IRobot
    {
        public ISimulationManager simulationManager { get; set; }
        public Node goalNode { get; set; }
        public Node initialNode { get; set; }
        public Node previousAction { get; set; }
        public Node currentAction { get; set; }
        public bool isAtGoalNode { get; set; }

        /// <summary>
        /// Counts progress toward the next decision in the same units as TimeRobotPerTile.
        /// </summary>
        private int counter;
    
        private void Start()
        {
            RobotMethods.InitializeRobotAtStart(this);
        }

        public MonoBehaviour GetMonoBehaviour()
        {
            return this;
        }
        
        private void FixedUpdate()
        {
            if (!simulationManager.simulationDone && !simulationManager.collisions)
            {
                // Each physics step adds 20, so with TimeRobotPerTile 100 a decision is requested
                // every fifth step, and only while a Python trainer is connected.
                counter += 20; 
                if (counter >= simulationManager.parameters.TimeRobotPerTile && Academy.Instance.IsCommunicatorOn)
                {
                    RequestDecision();
                    counter = 0;
                }
            }    
            
            // Called on every physics step, including after the run ends or a collision stops new
            // decisions.
            RobotMethods.UpdatePosition(this);        
        }

        public override void CollectObservations(VectorSensor sensor)
        {
            RobotMethods.CollectObservations(this, sensor);
        }

        public override void OnActionReceived(ActionBuffers actionBuffers)
        {
            RobotMethods.OnActionReceived(this, actionBuffers);
        }

        private void OnTriggerEnter(Collider other)
        {
            RobotMethods.CollisionEvent(this);
        }

        public void AssignGoalNode(Node node)
        {
            RobotMethods.AssignGoalNode(this, node);
            
        }

        public bool IsAtGoalNode()
        {
            return RobotMethods.RobotAtGoalNode(this);
        }

        public void ActionReceived(Node newAction)
        {
            RobotMethods.ActionReceived(this, newAction);
        }
    }
}
