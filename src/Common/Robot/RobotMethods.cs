/*
 * Shared robot behaviour, written against IRobot so each robot component only forwards its Unity
 * callbacks here. InitializeRobotAtStart builds the body and its physics. UpdatePosition then
 * eases the robot every physics step toward currentAction, which ActionReceived sets.
 * OnActionReceived turns a discrete action array into a Node. CollisionEvent, AssignGoalNode and
 * RobotAtGoalNode read or write state on the robot and its simulation manager.
 */
using System;
using System.Linq;
using Common.Scripts;
using DefaultNamespace;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Common.Robot
{
    public static class RobotMethods
    {
        
        public static void InitializeRobotAtStart(IRobot robot)
        {
            MonoBehaviour monoBehaviour = robot.GetMonoBehaviour();
            
            monoBehaviour.transform.localScale =
                Constants.SIZE_TILE * Constants.SCALE_ROBOT * Vector3.one;

            // Grid row maps to x and column to z; the y value rests the robot's bottom
            // Y_ROBOT_FLOATING above the floor.
            monoBehaviour.transform.localPosition = new Vector3(
                robot.initialNode.GridPosition.Row * Constants.SIZE_TILE,
                monoBehaviour.transform.localScale.y / 2 + Constants.Y_ROBOT_FLOATING,
                robot.initialNode.GridPosition.Column * Constants.SIZE_TILE);
            
            monoBehaviour.transform.eulerAngles = new Vector3(
                0,
                robot.initialNode.Degrees,
                0);
            
            
            // Unity sends trigger messages only when one of the colliders has a Rigidbody; gravity
            // is off so the robot keeps its floating height.
            monoBehaviour.gameObject.AddComponent<Rigidbody>();
            monoBehaviour.gameObject.GetComponent<Rigidbody>().useGravity = false;
            monoBehaviour.gameObject.GetComponent<Rigidbody>().isKinematic = false;

            BoxCollider boxCollider = monoBehaviour.gameObject.AddComponent<BoxCollider>();
            boxCollider.isTrigger = true;
        }

        public static void UpdatePosition(IRobot robot)
        {
            MonoBehaviour monoBehaviour = robot.GetMonoBehaviour();

            if (!robot.simulationManager.simulationDone && !robot.simulationManager.collisions)
            {
                if (robot.currentAction != null)
                {
                    // Sized so that one tile is covered in TimeRobotPerTile ms: with
                    // fixedDeltaTime 0.02 and 500 ms, step = SIZE_TILE*0.04, which is 25 steps per
                    // tile.
                    float step = Constants.SIZE_TILE * Time.fixedDeltaTime /
                                 (robot.simulationManager.parameters.TimeRobotPerTile / 1000f);

                    // The same scaling turns the Rotation parameter into degrees per step, so a
                    // full Rotation turn also lasts one tile interval.
                    float rotation = robot.simulationManager.parameters.Rotation * Time.fixedDeltaTime /
                                     (robot.simulationManager.parameters.TimeRobotPerTile / 1000f);

                    // MoveTowards never overshoots the target, and height is kept fixed, so the
                    // robot settles exactly on the tile centre.
                    monoBehaviour.transform.localPosition = Vector3.MoveTowards(monoBehaviour.transform.localPosition,
                        new Vector3(
                            robot.currentAction.GridPosition.Row * Constants.SIZE_TILE,
                            monoBehaviour.transform.localPosition.y,
                            robot.currentAction.GridPosition.Column * Constants.SIZE_TILE), step);

                    monoBehaviour.transform.rotation = Quaternion.RotateTowards(monoBehaviour.transform.rotation,
                        Quaternion.Euler(0, robot.currentAction.Degrees, 0), rotation);
                }
            }
        }

        public static void CollisionEvent(IRobot robot)
        {
            robot.simulationManager.collisions = true;
        }

        public static void CollectObservations(IRobot robot, VectorSensor sensor)
        {
            MonoBehaviour monoBehaviour = robot.GetMonoBehaviour();

            // Each robot adds four values in order: instance id, row, column, degrees.
            sensor.AddObservation(monoBehaviour.gameObject.GetInstanceID());
            
            Scripts.Node actionToCheck = robot.currentAction;

            // Before any action arrives, the starting node is reported instead.
            if (actionToCheck == null)
            {
                actionToCheck = robot.initialNode;
            }
        
            sensor.AddObservation(actionToCheck.GridPosition.Row);
            sensor.AddObservation(actionToCheck.GridPosition.Column);
            sensor.AddObservation(actionToCheck.Degrees);
        }

        public static void OnActionReceived(IRobot robot, ActionBuffers actionBuffers)
        {
            // Any exception from the first-action setup is reported instead of thrown, and the
            // action below is still applied.
            if (robot.simulationManager.simulationWaitingForFirstAction)
            {
                try
                {
                    robot.simulationManager.FirstActionReceived();
                }
                catch (Exception e)
                {
                    robot.simulationManager.OnErrorDuringSimulation(e.Message);
                }
            }

            // Index 0 is ignored; at least four discrete branches are needed, or indexing throws.
            int[] brainDecisions = actionBuffers.DiscreteActions.ToArray();

            int row = brainDecisions[1];
            int column = brainDecisions[2];
            int degrees = brainDecisions[3];

            robot.ActionReceived(new Scripts.Node(new Position(row, column), degrees));
        }
        
        public static void ActionReceived(IRobot robot, Scripts.Node newAction)
        {
            robot.previousAction = robot.currentAction;
            robot.currentAction = newAction;
            
            // goalNode must already be set. Node equality needs both tile and heading, so the
            // right tile with a different heading leaves the flag false.
            if (robot.goalNode.Equals(newAction))
            {
                robot.isAtGoalNode = true;
            } 
            else
            {
                robot.isAtGoalNode = false;
            }
        }

        public static void AssignGoalNode(IRobot robot, Scripts.Node node)
        {
            // Throws if the goal's position has no entry in goalNodesColors; since that happens
            // before goalNode is assigned, a failed lookup leaves the old goal in place.
            robot.GetMonoBehaviour().transform.Find(Constants.ROBOT_AGENT)
                .Find(Constants.ROBOT_AGENTCUBE_BLUE).GetComponent<Renderer>().material.color =
                robot.simulationManager.goalNodesColors[node.GridPosition];

            robot.goalNode = node;
        }

        public static bool RobotAtGoalNode(IRobot robot)
        {
            // Reflects the last commanded action, not the physical pose, so it can be true while
            // the robot is still moving.
            return robot.isAtGoalNode;
        }
    }
}
