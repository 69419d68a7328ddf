/*
 * Holds the shared simulation-manager logic, generic over the robot component type. SetUpWarehouse
 * runs start-up in a fixed order: read the input files, colour goal nodes, spawn robots, create
 * statistics, optionally size the agent's spaces, register the side channel, then send the
 * configuration to Python and wait. All state lives on the ISimulationManager passed in, and a
 * null parameters field marks a failed read that stops the chain. Afterwards, ML-Agents callbacks
 * send observations out and route actions back to robots by instance ID. StopSimulation or OnError
 * end the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Robot;
using Common.Scripts;
using Common.SideChannels;
using Common.Warehouse;
using DefaultNamespace;
using Newtonsoft.Json;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace Common.SimulationManager
{
    /// <summary>
    /// Lets one exception carry every failure collected across several parse attempts, through
    /// AggregateException.
    /// </summary>
    public class InvalidOrUnsupportedConfigException : AggregateException
    {
        public InvalidOrUnsupportedConfigException(Exception[] parseAttemptsExceptions) : base(parseAttemptsExceptions)
        {
        }
    }
    public static class SimulationManagerMethods
    {
        public static void SetUpWarehouse<T>(ISimulationManager simulationManager, GameObject robotPrefab, bool isDecisionMaker) where T : IRobot
        {
            ReadInput(simulationManager);

            // if there are errors, finish the simulation
            if(simulationManager.parameters == null){ return; }
            
            // Must come before SetUpRobots, which throws if goal colours are not yet set.
            SetColorsGoalNodes(simulationManager);
            // Fills robotIds, which SetUpStatistics reads next to create one history entry per
            // robot.
            SetUpRobots<T>(simulationManager, robotPrefab);
            SetUpStatistics(simulationManager);

            // if the simulation manager is the decision maker, set up the behavior parameters
            if (isDecisionMaker)
            {
                SetUpBehaviorParameters(simulationManager);
            }
            SetUpSideChannels(simulationManager);

            // Must run after SetUpSideChannels, since it sends through envChannel.
            StartSimulation(simulationManager);
        }
        
        public static void ShowCollisionMessage(ISimulationManager simulationManager)
        {
            // GUI.Box only draws when called from an OnGUI handler; the box is a fixed 100 by 25
            // pixel rectangle near the top-left corner.
            GUI.Box(new Rect(50, 50, 100, 25), "Collision!");
        }
        
        public static void UpdateStatistics<T>(ISimulationManager simulationManager, int timeStep) where T : IRobot
        {   
            // Records one sample per robot for this time step; robots are keyed by the GameObject
            // instance ID assigned in SetUpRobots.
            foreach (var (key, value) in simulationManager.robotGameObjects)
            {
                var robotParameters = value.GetComponent<T>();
                simulationManager.stats.UpdateStatistics(key, timeStep, robotParameters.currentAction, robotParameters.previousAction, robotParameters.goalNode);
            }
        }
        
        public static void CollectObservations<T>(ISimulationManager simulationManager, VectorSensor sensor) where T : IRobot
        {
            // Writes four values per robot in dictionary order (instance ID, row, column,
            // degrees), matching OBSERVATION_SIZE; with 3 robots the vector has 12 entries.
            foreach (var (key, value) in simulationManager.robotGameObjects)
            {
                sensor.AddObservation(key);

                var node = value.GetComponent<T>().currentAction;
                // Before any action has arrived, the robot reports its starting node instead.
                if(node == null)
                {
                    node = value.GetComponent<T>().initialNode;
                }
                sensor.AddObservation(node.GridPosition.Row);
                sensor.AddObservation(node.GridPosition.Column);
                sensor.AddObservation(node.Degrees);
            }
        }
        
        public static void OnActionReceived<T>(ISimulationManager simulationManager, ActionBuffers actionBuffers) where T : IRobot
        { 
            // The first action batch ends the waiting phase. A failure there, such as a missing
            // goal assignment, becomes an on-screen error instead of propagating, and the actions
            // below are still applied.
            if (simulationManager.simulationWaitingForFirstAction)
            {
                try
                {
                    simulationManager.FirstActionReceived();
                }
                catch (Exception exception)
                {
                    simulationManager.OnErrorDuringSimulation(exception.Message);
                }
            }

            for (var i = 0; i < simulationManager.parameters.NumberOfRobots; i++)
            {
                // The flat discrete buffer holds ACTION_SIZE slots per robot in order, so robot i
                // reads indices i*4 to i*4+3; for i = 2 that is slots 8 to 11.
                var actions = actionBuffers.DiscreteActions.Skip(i * Constants.ACTION_SIZE).Take(Constants.ACTION_SIZE).ToArray();
                // The first slot names the target robot by instance ID, so blocks need not follow
                // robotIds order; an ID missing from robotGameObjects throws KeyNotFoundException.
                var instanceID = actions[0];
                var row = actions[1];
                var column = actions[2];
                var degrees = actions[3];
                
                // set the currentAction to the new action of the mlagent (action decided by Python)
                simulationManager.robotGameObjects[instanceID].GetComponent<T>().ActionReceived(new Node(new Position(row, column), degrees));
            }
        }
        
        public static void FirstActionReceived<T>(ISimulationManager simulationManager) where T : IRobot
        {
            // do not start when simulation has finished
            if (simulationManager.simulationDone)
            {
                return;
            }
            
            // if goal nodes order not fixed, check if all robots have received their goal node from the
            // algorithm.
            if (simulationManager.parameters.GoalNodesOrderNotFixed)
            {
                foreach (var (key, value) in simulationManager.robotGameObjects)
                {
                    if (value.GetComponent<T>().goalNode == null)
                    {
                        throw new Exception($"The Python code did not assign a goal node for robot with instanceID {key}");
                    }
                }
            }
            
            // Clears the waiting message set in StartSimulation and stops the timer started there,
            // fixing the time Python took to answer.
            simulationManager.simulationWaitingForFirstAction = false;
            simulationManager.errorMessageCanvas = ""; 
            simulationManager.stats.StopStopWatchUntilFirstAction();
        }

        public static void AssignGoalNode<T>(ISimulationManager simulationManager, int robotID, Node node) where T : IRobot
        {
            // Assigns regardless of whether goals are preset; AlgorithmAssignsGoalNode is the
            // guarded variant for goals coming from Python.
            simulationManager.robotGameObjects[robotID].GetComponent<T>().AssignGoalNode(node);
        }

        public static void AlgorithmAssignsGoalNode<T>(ISimulationManager simulationManager, int robotID, Node node) where T : IRobot
        {
            // Goals may only come from Python when the config sets GoalNodesOrderNotFixed;
            // EnvSideChannel catches this exception and ends the simulation.
            if (!simulationManager.parameters.GoalNodesOrderNotFixed)
            {
                throw new Exception("unity not excepting goal assignment from Python code, goals are preset"); 
            }
            simulationManager.robotGameObjects[robotID].GetComponent<T>().AssignGoalNode(node);
        }
        
        public static bool AllRobotsAtGoalNode<T>(ISimulationManager simulationManager) where T : IRobot
        {
            // Returns true for an empty robot set, since no robot fails the check.
            foreach (var (_, value) in simulationManager.robotGameObjects)
            {
                if (!value.GetComponent<T>().isAtGoalNode)
                {
                    return false;
                }
            }

            return true;
        }
        
        private static void ReadInput(ISimulationManager simulationManager)
        {
            try
            {
                // Both the input file and the config path named inside it resolve under
                // StreamingAssets.
                var path = Path.Combine(Application.streamingAssetsPath, Constants.INPUT_OUTPUT_FILE);
                var text = File.ReadAllText(path);
                var parsedInputOutput = JsonConvert.DeserializeObject<InputOutput>(text);
                // Validation runs before any field is copied, so a bad file leaves
                // warehouseConfigFile and statsDirectory unset.
                parsedInputOutput.CheckValidityFromJson();
                simulationManager.warehouseConfigFile = parsedInputOutput.ConfigFile; // set the warehouse config for the ConfigReader in this class
                simulationManager.statsDirectory = parsedInputOutput.StatsDirectory;
                var configReader = new ConfigReader(simulationManager.warehouseConfigFile);
                simulationManager.parameters = configReader.ReadJsonConfig();
            }
            catch (Exception exception)
            {
                Debug.Log(exception.StackTrace);
                // Any failure in reading or parsing also clears parameters, which SetUpWarehouse
                // checks to abort start-up.
                OnError(simulationManager, exception.Message, true);
            }
        }
        
        private static void SetColorsGoalNodes(ISimulationManager simulationManager)
        {
            simulationManager.goalNodesColors = new Dictionary<Position, Color>();
            // get unique colors for each goal node
            var rnd = new System.Random();
            var colors = new HashSet<Color>();
            
            var goalNodeIndex = 0;
            // Draws random opaque colours until there is one distinct colour per goal node. A
            // colour equal to the wall or tile colour, or one already drawn, is discarded and
            // redrawn. goalNodeIndex advances only on an accepted colour.
            while (colors.Count < simulationManager.parameters.GoalNodes.Length)
            {
                var color = new Color((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble(), 1.0f);
                // in case the randomly generated color causes issues (unlikely due to the continuous double range):
                if (color.Equals(Constants.COLOR_WALL) || color.Equals(Constants.COLOR_TILE))
                {
                    continue;
                }

                if (colors.Add(color))
                {
                    // Dictionary.Add throws if two goal positions compare equal.
                    simulationManager.goalNodesColors.Add(simulationManager.parameters.GoalNodes[goalNodeIndex].GridPosition, color);
                    goalNodeIndex++;
                }
            }
        }
        
        private static void SetUpRobots<T>(ISimulationManager simulationManager, GameObject robotPrefab) where T : IRobot
        {  
            // Guards the call order: colours must be assigned before robots are spawned.
            if(simulationManager.goalNodesColors == null)
            {
                throw new Exception("colors goal nodes have not been set up");
            }

            // assign initial nodes to each prefab and set up the warehouse and robots
            simulationManager.robotGameObjects = new Dictionary<int, GameObject>();
            simulationManager.robotIds = new int[simulationManager.parameters.NumberOfRobots];
            
            for (var robot = 0; robot < simulationManager.parameters.NumberOfRobots; robot++)
            {
                // Each robot is a fresh copy of the prefab, which must carry a component of type
                // T.
                var robotGameObject = GameObject.Instantiate(robotPrefab);
                var robotParameters = robotGameObject.GetComponent<T>();
                
                // give robot access to simulation manager and parameters
                robotParameters.simulationManager = simulationManager;

                // Robot i takes InitialNodes[i]; WarehouseParameters validation ensures the array
                // has NumberOfRobots entries.
                robotParameters.initialNode = simulationManager.parameters.InitialNodes[robot];
                
                // The GameObject instance ID becomes the robot ID used in observations, actions,
                // goal assignments and statistics.
                simulationManager.robotIds[robot] = robotGameObject.GetInstanceID();
                simulationManager.robotGameObjects.Add(robotGameObject.GetInstanceID(), robotGameObject);
                
                // goal nodes are preset when their order is fixed
                if (!simulationManager.parameters.GoalNodesOrderNotFixed)
                {
                    // Robot i gets GoalNodes[i]. Otherwise the goal stays unset until Python
                    // assigns one, which FirstActionReceived then checks.
                    robotParameters.AssignGoalNode(simulationManager.parameters.GoalNodes[robot]);
                }
            }
        }
        
        private static void SetUpSideChannels(ISimulationManager simulationManager)
        {
            // set up the side channel for this Unity instance
            simulationManager.envChannel = new EnvSideChannel();
            // Registering with SideChannelManager lets ML-Agents route messages carrying this
            // channel's GUID to it; the back reference set next lets incoming goal assignments
            // reach this manager.
            SideChannelManager.RegisterSideChannel(simulationManager.envChannel);
            simulationManager.envChannel.simulationManager = simulationManager;
        }
        
        private static void SetUpBehaviorParameters(ISimulationManager simulationManager)
        {
            // set the behavior parameters of the agent, that has been spawned due to the Behavior Parameters 
            // scripts attached to the Agent prefab
            var behaviourParams = simulationManager.GetMonoBehaviour().GetComponent<BehaviorParameters>();
            // Sizes the single agent's spaces to cover every robot; for example, 3 robots give 12
            // observations and 12 discrete action slots.
            behaviourParams.BrainParameters.VectorObservationSize = simulationManager.parameters.NumberOfRobots * Constants.OBSERVATION_SIZE;
            behaviourParams.BrainParameters.ActionSpec = ActionSpec.MakeDiscrete(new int[simulationManager.parameters.NumberOfRobots * Constants.ACTION_SIZE]);
        }
        
        private static void SetUpStatistics(ISimulationManager simulationManager)
        {
            // Creates one empty history per robot ID produced by SetUpRobots.
            simulationManager.stats = new Statistics(simulationManager.robotIds);
        }
        
        private static void StartSimulation(ISimulationManager simulationManager)
        {
            // the side channel sends the configuration to Python as a JSON string
            var message = JsonConvert.SerializeObject(new
            {
                Matrix = simulationManager.parameters.Matrix,
                Rotation = simulationManager.parameters.Rotation,
                DiscreteActionSize = Constants.ACTION_SIZE, 
                VectorObservationSize = Constants.OBSERVATION_SIZE,
                NumberOfRobots = simulationManager.parameters.NumberOfRobots,
                InitialNodes = simulationManager.parameters.InitialNodes,
                GoalNodes = simulationManager.parameters.GoalNodes,
                GoalNodesOrderNotFixed = simulationManager.parameters.GoalNodesOrderNotFixed,
                RobotIDs = simulationManager.robotIds
            });
            
            // Stays on screen until FirstActionReceived clears it.
            simulationManager.errorMessageCanvas = Constants.WAITING_MESSAGE;

            // The stopwatch starts before the message goes out, so the measured time covers
            // Python's whole reply.
            simulationManager.stats.StartStopWatchUntilFirstAction();
            simulationManager.envChannel.SendEnv(message);
        }
        
        public static void StopSimulation(ISimulationManager simulationManager)
        {
            // Marks the run as done first, so robots stop requesting decisions even if saving
            // fails.
            simulationManager.simulationDone = true;
            if (simulationManager.statsDirectory != null)
            {
                var savePath = Path.Combine(simulationManager.statsDirectory, Constants.STATS_FILE);
                try
                {
                    // An exception while saving only replaces the on-screen message; the run stays
                    // finished.
                    simulationManager.stats.SaveStatistics(savePath);
                    simulationManager.errorMessageCanvas = "statistics saved to " + savePath;
                }
                catch (Exception exception)
                {
                    Debug.Log(exception.StackTrace);
                    simulationManager.errorMessageCanvas = exception.Message;
                }
            }
            else
            {
                simulationManager.errorMessageCanvas = "No statistics saved. No directory was provided.";
            }
        }

        
        public static void OnError(ISimulationManager simulationManager, string message, bool onReadInput)
        {
            // onReadInput is true only when called from ReadInput. Clearing parameters there makes
            // SetUpWarehouse skip the remaining steps, while errors during a running simulation
            // keep parameters.
            simulationManager.simulationDone = true;

            if(onReadInput){
                simulationManager.parameters = null;
            }
            
            simulationManager.errorMessageCanvas = message;
        }
    }
}
