/*
 * Feeds two robots' paths to Statistics one step at a time, then checks the path lengths,
 * makespan, sum of costs and history that SaveStatistics writes to a JSON file.
 */
using System.IO;
using Common.Scripts;
using Common.Warehouse;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class StatisticsTests
    {
        private static Node At(int row, int column) => new Node(new Position(row, column), 0);

        [Fact]
        public void PathLengthCountsFromTheLastArrivalAtTheGoal()
        {
            var goal = At(0, 2);
            // Robot ids 7 and 8 become the keys "7" and "8" in the saved JSON.
            var stats = new Statistics(new[] { 7, 8 });
            // Robot 7 reaches its goal at 2, leaves it at 3 and is back at 4; robot 8 arrives at 2
            // and stays. A step before any action is not recorded.
            Node[] path7 = { null, At(0, 1), goal, At(1, 2), goal, goal };
            Node[] path8 = { null, At(0, 1), goal, goal, goal, goal };
            for (var step = 0; step < path7.Length; step++)
            {
                // At step 0 both the node and the previous node are null.
                stats.UpdateStatistics(7, step, path7[step], step > 0 ? path7[step - 1] : null, goal);
                stats.UpdateStatistics(8, step, path8[step], step > 0 ? path8[step - 1] : null, goal);
            }
            var file = Path.GetTempFileName();

            stats.SaveStatistics(file);

            var saved = JObject.Parse(File.ReadAllText(file));
            // Robot 7 counts 4, its last arrival, rather than 2, its first. Makespan is the larger
            // length, 4, and the sum of costs is 4 + 2 = 6.
            Assert.Equal(4, (int)saved["LengthOfPaths"]["7"]);
            Assert.Equal(2, (int)saved["LengthOfPaths"]["8"]);
            Assert.Equal(4, (int)saved["MakeSpan"]);
            Assert.Equal(6, (int)saved["SumOfCosts"]);
            // Robot 7 left its goal at step 3, and robot 8 was away from its goal only at step 1.
            Assert.Equal(new[] { 3 }, saved["History"]["7"]["timesteps not at goal node but previous node was goal node"].ToObject<int[]>());
            Assert.Equal(new[] { 1 }, saved["History"]["8"]["all timesteps not at goal"].ToObject<int[]>());
        }
    }
}
