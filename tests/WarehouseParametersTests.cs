/*
 * Checks the warehouse config check: a small valid setup passes, and each single change listed in
 * Faults makes CheckParameterValidity throw a plain Exception with an exact message.
 */
using System;
using Common.Scripts;
using Common.Warehouse;
using Xunit;

namespace Tests
{
    public class WarehouseParametersTests
    {
        private static Node At(int row, int column, int degrees) => new Node(new Position(row, column), degrees);

        /// <summary>
        /// The check treats cells holding 1 as walls: (0, 1) and (2, 2) hold 1 and are reported as
        /// walls below. The node degrees are multiples of the rotation, 90.
        /// </summary>
        private static WarehouseParameters Valid() => new WarehouseParameters
        {
            Matrix = new[] { new[] { 1, 1, 1 }, new[] { 0, 3, 4 }, new[] { 5, 6, 1 } },
            Rotation = 90,
            TimeRobotPerTile = 500,
            NumberOfRobots = 2,
            InitialNodes = new[] { At(1, 0, 0), At(1, 1, 90) },
            GoalNodes = new[] { At(2, 0, 180), At(1, 2, 270) }
        };

        /// <summary>
        /// Each entry breaks exactly one thing in a fresh Valid() setup. With a rotation of 90,
        /// node angles of 45 and 30 are refused even though 30 divides 90.
        /// </summary>
        public static TheoryData<Action<WarehouseParameters>, string> Faults => new TheoryData<Action<WarehouseParameters>, string>
        {
            { p => p.Matrix = new int[0][], "Matrix has length 0." },
            { p => p.Matrix[2] = new[] { 5, 6 }, "Matrix has incorrect shape" },
            { p => p.Matrix[2][2] = 2, "Matrix contains unaccepted values 2 at position (2, 2)." },
            { p => p.Rotation = 40, "Invalid rotation in config file, rotation should be a divisor of 90" },
            { p => p.NumberOfRobots = 3, "Number of robots (3) does not coincide with number of initial nodes (2) and/or number of goal nodes (2)." },
            { p => p.InitialNodes[1] = At(0, 1, 90), "Initial node [(0, 1), 90] is a wall." },
            { p => p.InitialNodes[0] = At(1, 0, 45), "Initial node [(1, 0), 45] has an invalid rotation." },
            { p => p.GoalNodes[0] = At(2, 2, 0), "Goal node [(2, 2), 0] is a wall." },
            { p => p.GoalNodes[1] = At(1, 2, 30), "Goal node [(1, 2), 30] has an invalid rotation." }
        };

        [Fact]
        public void ValidConfigPasses()
        {
            Valid().CheckParameterValidity();
        }

        [Theory]
        [MemberData(nameof(Faults))]
        public void FaultyConfigIsRefusedWithItsReason(Action<WarehouseParameters> fault, string message)
        {
            var parameters = Valid();
            fault(parameters);

            // Assert.Throws matches the exact type, so a subclass of Exception would fail the
            // test.
            var exception = Assert.Throws<Exception>(parameters.CheckParameterValidity);
            Assert.Equal(message, exception.Message);
        }
    }
}
