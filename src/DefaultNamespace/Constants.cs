/*
 * Collects the shared constants: input and output file names, per-robot observation and action
 * widths, tile and robot dimensions and colours, camera speeds, prefab names, the side channel
 * GUID (which the Python side must match), and the integer codes allowed in the warehouse matrix.
 */
using UnityEngine;

namespace DefaultNamespace
{
    public static class Constants
    {
        // files
        public const string INPUT_OUTPUT_FILE = "InputOutput.json";
        public const string STATS_FILE = "Stats.json";
        
        // agent action parameters
        public static readonly int OBSERVATION_SIZE = 4;
        /// <summary>
        /// OBSERVATION_SIZE and ACTION_SIZE both equal four because each robot contributes instance
        /// ID, row, column and degrees.
        /// </summary>
        public static readonly int ACTION_SIZE = 4; 
        
        // warehouse parameters
        public static readonly Color COLOR_WALL = Color.black;
        /// <summary>
        /// Random goal colours equal to COLOR_WALL or COLOR_TILE are redrawn, so goals stand out
        /// from walls and tiles.
        /// </summary>
        public static readonly Color COLOR_TILE = Color.white; 
        public static readonly float SIZE_TILE = 1.0f;     
        public static readonly float HEIGHT_TILE = 0.2f;    
        public static readonly float HEIGHT_WALL = 1.0f;
        public static readonly float SCALE_ROBOT = 0.49f;
        public static readonly float Y_ROBOT_FLOATING = 0.2f;
        public static readonly float CAMERA_SPEED = 10.0f;
        public static readonly float CAMERA_SENSITIVITY = 3.0f;
        public static readonly string WAITING_MESSAGE = "WAITING FOR ACTIONS ALGORITHM";

        // unity prefabs names
        public static readonly string TILE_ARROW_1 = "arrow1";
        public static readonly string TILE_ARROW_2 = "arrow2";
        public static readonly string TILE_1 = "tile1";
        public static readonly string TILE_2 = "tile2";

        public static readonly string ROBOT_AGENT = "Agent";
        public static readonly string ROBOT_AGENTCUBE_BLUE = "AgentCube_Blue";
        
        // unity side channel
        public static readonly string ENV_SIDE_CHANNEL_ID = "621f0a70-4f87-11ea-a6bf-784f4387d1f7";
        
        // warehouse codes 
        public static readonly int CODE_WALL = 1;
        /// <summary>
        /// CODE_WALL and the codes around it are the only values CheckMatrix accepts, so 2 is
        /// rejected; only the wall code blocks a node.
        /// </summary>
        public static readonly int CODE_TILE = 0;
        public static readonly int CODE_TILE_ARROW_EAST = 3;
        public static readonly int CODE_TILE_ARROW_SOUTH = 4;
        public static readonly int CODE_TILE_ARROW_WEST = 5;
        public static readonly int CODE_TILE_ARROW_NORTH = 6;
    }
}
