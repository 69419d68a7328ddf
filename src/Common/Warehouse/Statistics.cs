/*
 * Tracks, for each robot ID, which time steps it spent at or away from its goal and when it left
 * the goal, and times the wait until the first action. Callers start and stop the stopwatch, feed
 * one sample per robot per time step through UpdateStatistics, then call SaveStatistics once at
 * the end. SaveStatistics derives each robot's path length from the history and writes everything
 * as indented JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Scripts;

// History = Dict[
//      int, // robotID, 
//      Dict[
//          string, // "all timesteps at goal", "all timesteps not at goal", "timesteps not at goal node but previous node was goal node" 
//          List[int] // timesteps
//  
// so get the timestep in "all timesteps at goal" that is the first one after the highest (last) timestep in "timesteps not at goal node but previous node was goal node" 

namespace Common.Warehouse
{
    public class Statistics
    {
        private static string NOT_AT_GOAL_KEY = "all timesteps not at goal";
        private static string AT_GOAL_KEY = "all timesteps at goal";
        private static string AT_GOAL_PREVIOUS_NOT_KEY = "timesteps not at goal node but previous node was goal node";
        /// <summary>
        /// Filled by ComputeLengthOfPaths: maps each robot ID to the time step at which the robot
        /// reached its goal for the last time.
        /// </summary>
        private Dictionary<int, int> lengthOfPaths = new Dictionary<int, int>();
        private Stopwatch stopwatchUntilFirstAction = new Stopwatch ();
        private Dictionary<int, Dictionary<string,List<int>>> history = 
            new Dictionary<int, Dictionary<string, List<int>>>(); 
        
        public Statistics(int[] robotIDs)
        {
            // Every robot ID must be registered here; UpdateStatistics with an unknown ID throws
            // on the dictionary lookup.
            foreach (var idRobot in robotIDs)
            {
                history.Add(idRobot, new Dictionary<string, List<int>>());
                history[idRobot].Add(NOT_AT_GOAL_KEY, new List<int>());
                history[idRobot].Add(AT_GOAL_KEY, new List<int>());
                history[idRobot].Add(AT_GOAL_PREVIOUS_NOT_KEY, new List<int>());
            }
        }
        
        public void UpdateStatistics(int instanceID, int timeStep, Node currentAction, Node previousAction, Node goalNode)
        {
            // No sample is recorded before the robot has received an action.
            if (currentAction == null)
            {
                return;
            }
            
            if (!currentAction.Equals(goalNode))
            {
                // not yet at goal node
                
                history[instanceID][NOT_AT_GOAL_KEY].Add(timeStep);    
                
                // Logged only on the step right after a step spent at the goal.
                if (previousAction != null && previousAction.Equals(goalNode))
                {
                    // agent just moved away from goal node
                    history[instanceID][AT_GOAL_PREVIOUS_NOT_KEY].Add(timeStep);
                }

                return;
            }
            
            // agent at goal node
            history[instanceID][AT_GOAL_KEY].Add(timeStep);
        }

        public void SaveStatistics(string path)
        {
            // Must run before SaveTo, since MakeSpan and SumOfCosts read the lengths it fills. It
            // uses Dictionary.Add, so a second SaveStatistics call on the same instance throws on
            // a duplicate key.
            ComputeLengthOfPaths();
            SaveTo(path);

            return;

            void SaveTo(string savePath)
            {  
                File.WriteAllText(savePath, JsonConvert.SerializeObject(new
                {
                    TimeInMsUntilFirstAction = stopwatchUntilFirstAction.Elapsed.TotalMilliseconds,
                    MakeSpan = ComputeMakeSpan(),
                    SumOfCosts = ComputeSumOfCosts(),
                    LengthOfPaths = lengthOfPaths,
                    History = history
                }, Formatting.Indented));
            }
        }
        
        public void StartStopWatchUntilFirstAction()
        {
            stopwatchUntilFirstAction.Start();
        }
        
        public void StopStopWatchUntilFirstAction()
        {
            stopwatchUntilFirstAction.Stop();
        }
        
        private int ComputeMakeSpan()
        {
            // Makespan is the largest per-robot length and sum of costs is their total; lengths 7
            // and 12 give 12 and 19.
            return lengthOfPaths.Values.Max();
        }
        
        private int ComputeSumOfCosts()
        {
            return lengthOfPaths.Values.Sum();
        }

        private void ComputeLengthOfPaths()
        {
            foreach (var (id, keysValues) in history)
            {
                var timestepLastAtGoal = 0;
                // A robot that never left its goal gets the first step at which it was at the
                // goal.
                if (keysValues[AT_GOAL_PREVIOUS_NOT_KEY].Count == 0)
                {
                    timestepLastAtGoal = keysValues[AT_GOAL_KEY][0];
                    lengthOfPaths.Add(id, timestepLastAtGoal);
                    continue;
                }
                
                // Otherwise the length is the first at-goal step after the last departure. A robot
                // at the goal on steps 5 to 7, away from step 8 and back on step 12 gets length
                // 12.
                var lastMoveAwayFromGoal = keysValues[AT_GOAL_PREVIOUS_NOT_KEY][keysValues[AT_GOAL_PREVIOUS_NOT_KEY].Count - 1];
                timestepLastAtGoal = keysValues[AT_GOAL_KEY].Find(x => x > lastMoveAwayFromGoal);
                lengthOfPaths.Add(id, timestepLastAtGoal);
            }
        }
    }
}
