/*
 * One floor cell. SetTile sets its look from a matrix code: a plain tile, a wall, or any other
 * code treated as a highway whose arrow children are shown and rotated. SetColor, SetAsTrigger and
 * SetPosition are called afterwards by the floor builder. Child objects are found by the Constants
 * names, so the prefab must contain them.
 */
using Common.Warehouse;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.Serialization;

namespace Common.Scripts
{
    public class Tile : MonoBehaviour
    {
        /// <summary>
        /// Kept so that SetAsHighway and SetSize can branch on the code.
        /// </summary>
        private int type;

        private Common.SimulationManager.ISimulationManager simulationManager;

        public void SetTile(int code, Common.SimulationManager.ISimulationManager simulationManager)
        {
            type = code;
            
            this.simulationManager = simulationManager;
            
            // Any code that is neither tile nor wall, including an unknown one, becomes a highway.
            if (code == Constants.CODE_TILE)
            {
                SetAsTile();
            } 
            else if (code == Constants.CODE_WALL)
            {
                SetAsWall();
            }
            else
            {
                SetAsHighway();
            }
            
            // Runs after the look is chosen; it depends on type only.
            SetSize();
        }

        public void SetColor(Color color)
        {
            // Set tile color
            gameObject.GetComponent<Renderer>().material.color = color;

            // Arrows get the negated colour so they stay visible against the new tile colour; side
            // pieces match the tile.
            var negateColor = UtilityMethods.GetNegativeColor(color);
            // This are the tile highway lanes if active
            transform.Find(Constants.TILE_ARROW_1).GetComponent<Renderer>().material.color = negateColor;
            transform.Find(Constants.TILE_ARROW_2).GetComponent<Renderer>().material.color = negateColor;
            
            // These are the tiles highway sides if active
            transform.Find(Constants.TILE_1).GetComponent<Renderer>().material.color = color;
            transform.Find(Constants.TILE_2).GetComponent<Renderer>().material.color = color;
        }
        
        public void SetAsTrigger()
        {
            // Turns on the prefab's box collider as a trigger, which robots detect.
            gameObject.GetComponent<BoxCollider>().enabled = true;
            gameObject.GetComponent<BoxCollider>().isTrigger = true;
        }

        public void SetPosition(int row, int column)
        {
            // Uses the same row-to-x, column-to-z mapping as the robots.
            this.gameObject.transform.position = new Vector3(row * Constants.SIZE_TILE, 0, column * Constants.SIZE_TILE);
        }

        private void SetAsTile()
        {
            SetArrow(false);
            SetColor(Constants.COLOR_TILE);
        }

        private void SetAsWall()
        {
            SetArrow(false);
            
            SetColor(Constants.COLOR_WALL);
        }

        private void SetAsHighway()
        {
            SetArrow(true);

            // A code matching none of these three keeps the prefab's current rotation.
            if (type == Constants.CODE_TILE_ARROW_SOUTH)
            {
                transform.rotation = Quaternion.Euler(0, 90, 0);
            }
            
            if (type == Constants.CODE_TILE_ARROW_WEST)
            {
                transform.rotation = Quaternion.Euler(0, 180, 0);
            }
            
            if (type == Constants.CODE_TILE_ARROW_NORTH)
            {
                transform.rotation = Quaternion.Euler(0, 270, 0);
            }
            
            // SetColor paints the arrows negated, and the lines below then override that with wall
            // colour for the lanes and tile colour for the sides.
            SetColor(Constants.COLOR_TILE);
            // This are the tile highway lanes if active
            transform.Find(Constants.TILE_ARROW_1).GetComponent<Renderer>().material.color = Constants.COLOR_WALL;
            transform.Find(Constants.TILE_ARROW_2).GetComponent<Renderer>().material.color = Constants.COLOR_WALL;
            
            // These are the tiles highway sides if active
            transform.Find(Constants.TILE_1).GetComponent<Renderer>().material.color = Constants.COLOR_TILE;
            transform.Find(Constants.TILE_2).GetComponent<Renderer>().material.color = Constants.COLOR_TILE;
        }
        
        private void SetArrow(bool active)
        {
            // This are the tile highway lanes if active
            transform.Find(Constants.TILE_ARROW_1).gameObject.SetActive(active);
            transform.Find(Constants.TILE_ARROW_2).gameObject.SetActive(active);
            
            // These are the tiles highway sides if active
            transform.Find(Constants.TILE_1).gameObject.SetActive(active);
            transform.Find(Constants.TILE_2).gameObject.SetActive(active);
        }

        private void SetSize()
        {
            // Walls use HEIGHT_WALL, all other cells HEIGHT_TILE.
            gameObject.transform.localScale = new Vector3(Constants.SIZE_TILE, type == Constants.CODE_WALL ? Constants.HEIGHT_WALL : Constants.HEIGHT_TILE, Constants.SIZE_TILE);
        }
    }
}
