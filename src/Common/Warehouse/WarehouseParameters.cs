/*
 * Holds the warehouse configuration parsed from JSON: the tile grid, rotation step, time per tile,
 * robot count, and per-robot initial and goal nodes. CheckParameterValidity throws on the first
 * rule broken. Its checks run in an order where later ones rely on earlier ones, since the node
 * checks index both the matrix and the node arrays.
 */
using System;
using System.ComponentModel;
using Common.Scripts;
using DefaultNamespace;
using Newtonsoft.Json;

namespace Common.Warehouse
{
    public class WarehouseParameters
    {
        [JsonProperty(Required = Required.Always)]
        public int[][] Matrix { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public int Rotation { get; set; }

        [JsonProperty(Required = Required.Always)]
        public int TimeRobotPerTile { get; set; }

        [JsonProperty(Required = Required.Always)]
        public int NumberOfRobots { get; set; }

        [JsonProperty(Required = Required.Always)]
        public Node[] InitialNodes { get; set; }

        [JsonProperty(Required = Required.Always)]
        public Node[] GoalNodes { get; set; }

        /// <summary>
        /// Omitting this key leaves goals preset in config order; true means Python assigns them
        /// over the side channel.
        /// </summary>
        [DefaultValue(false)]
        public bool GoalNodesOrderNotFixed { get; set; }

        public void CheckParameterValidity()
        {
            // Matrix and robot count are checked before nodes because CheckValidityNodes indexes
            // the matrix by node positions and both node arrays by NumberOfRobots.
            CheckMatrix();
            CheckRotation();
            CheckNumberOfRobots();
            CheckValidityNodes();
        }

        private void CheckMatrix()
        {
            var numberOfRows = Matrix.Length;
            if (numberOfRows == 0)
            {
                throw new Exception("Matrix has length 0.");
            }

            // Row 0 sets the expected width and every other row must match it, so jagged input is
            // rejected.
            var numberOfColumns = Matrix[0].Length;

            for (var rowIndex = 0; rowIndex < numberOfRows; rowIndex++)
            {
                if(Matrix[rowIndex].Length != numberOfColumns)
                {
                    throw new Exception("Matrix has incorrect shape");
                }

                for (var columnIndex = 0; columnIndex < numberOfColumns; columnIndex++)
                {
                    // Only the six codes in Constants are accepted, so a value such as 2 is
                    // rejected.
                    if (IsInvalidCode(Matrix[rowIndex][columnIndex]))
                    {
                        throw new Exception($"Matrix contains unaccepted values {Matrix[rowIndex][columnIndex]} at position ({rowIndex}, {columnIndex}).");
                    }
                }
            }
        }

        private static bool IsInvalidCode(int code)
        {
            return code != Constants.CODE_WALL &&
                   code != Constants.CODE_TILE &&
                   code != Constants.CODE_TILE_ARROW_EAST &&
                   code != Constants.CODE_TILE_ARROW_SOUTH &&
                   code != Constants.CODE_TILE_ARROW_WEST &&
                   code != Constants.CODE_TILE_ARROW_NORTH;
        }
        
        private void CheckRotation()
        {
            // 90 must divide evenly by the rotation step: 30 and 45 pass, but 40 fails since 90 %
            // 40 = 10.
            if (90 % Rotation != 0)
            {
                throw new Exception("Invalid rotation in config file, rotation should be a divisor of 90");
            }
        }
        
        private void CheckNumberOfRobots()
        {
            // Every robot needs exactly one initial and one goal node, so both array lengths must
            // equal NumberOfRobots.
            if (NumberOfRobots != InitialNodes.Length || NumberOfRobots != GoalNodes.Length)
            {
                throw new Exception($"Number of robots ({NumberOfRobots}) does not coincide with number of initial nodes ({InitialNodes.Length}) and/or number of goal nodes ({GoalNodes.Length}).");
            }
        }
        
        private void CheckValidityNodes()
        {
            for (var robot = 0; robot < NumberOfRobots; robot++)
            {
                var initialNode = InitialNodes[robot];
                // Only the wall code blocks a node; plain and arrow tiles are allowed.
                if (IsTileInaccessible(Matrix[initialNode.GridPosition.Row][initialNode.GridPosition.Column]))
                {
                    throw new Exception($"Initial node {initialNode} is a wall.");
                }
                if (IsInvalidNodeRotation(Rotation, initialNode.Degrees))
                {
                    throw new Exception($"Initial node {initialNode} has an invalid rotation.");
                }
                
                var goalNode = GoalNodes[robot];
                if (IsTileInaccessible(Matrix[goalNode.GridPosition.Row][goalNode.GridPosition.Column]))
                {
                    throw new Exception($"Goal node {goalNode} is a wall.");
                }
                if (IsInvalidNodeRotation(Rotation, goalNode.Degrees))
                {
                    throw new Exception($"Goal node {goalNode} has an invalid rotation.");
                }
            }
        }
        
        private static bool IsTileInaccessible(int tileCode)
        {
            return tileCode == Constants.CODE_WALL;
        }
        
        private static bool IsInvalidNodeRotation(int rotationStep, int rotation)
        {
            // A node's degrees must be a multiple of the step; with step 45, 135 passes and 100
            // fails.
            return rotation % rotationStep != 0;
        }
    }
}
