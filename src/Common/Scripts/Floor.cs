/*
 * Builds the visible warehouse floor at start-up from the manager's parameter matrix. For each
 * cell it creates a tile from the prefab and colours goal cells. Wall cells get trigger colliders,
 * and each tile is positioned and parented under this object. The camera is then aimed at the
 * finished floor. If parameters is null, nothing is built.
 */
using System;
using Common.SimulationManager;
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    public class Floor : MonoBehaviour
    {
        [SerializeField]
        private GameObject tileEastArrow;
        
        [SerializeField]
        private Camera mainCamera;
        
        [SerializeField]
        private MonoBehaviour SimulationController;
        
        private ISimulationManager simulationManager;
        
        private void Start()
        {
            simulationManager = SimulationController as ISimulationManager;
            
            if (simulationManager.parameters != null)
            {
                // Every row is read up to Matrix[0].Length, so the matrix is assumed rectangular.
                for (int i = 0; i < simulationManager.parameters.Matrix.Length; i++) 
                {
                    for (int j = 0; j < simulationManager.parameters.Matrix[0].Length; j++) 
                    {
                        GameObject newTile = CreateTile(simulationManager.parameters.Matrix[i][j]);
                        
                        // Goal colouring runs after SetTile, so it overrides the default tile
                        // colours.
                        if (simulationManager.goalNodesColors.ContainsKey(new Position(i, j)))
                        {
                            newTile.GetComponent<Tile>().SetColor(simulationManager.goalNodesColors[new Position(i, j)]);
                        }
                        
                        // Wall tiles become triggers, so a robot entering one fires its collision
                        // event.
                        if (simulationManager.parameters.Matrix[i][j] == Constants.CODE_WALL)
                        {
                            newTile.GetComponent<Tile>().SetAsTrigger();
                        }

                        newTile.GetComponent<Tile>().SetPosition(i, j);
                        
                        // Tiles must be parented before SetCamera, whose bounds cover only this
                        // object's children.
                        newTile.transform.parent = gameObject.transform;
                    }
                }
                
                SetCamera();
            }
        }

        private void SetCamera()
        {
            int max = Math.Max(simulationManager.parameters.Matrix.Length, simulationManager.parameters.Matrix[0].Length);

            // For a 10x6 grid, max is 10, so the camera sits at x=11, y=10, z=-1 in tile units,
            // beyond the far row end and raised.
            mainCamera.gameObject.transform.position = new Vector3(Constants.SIZE_TILE * max + Constants.SIZE_TILE, Constants.SIZE_TILE * max, -Constants.SIZE_TILE);
            mainCamera.gameObject.transform.LookAt(gameObject.GetBoundsWithChildren().center);
        }
        
        private GameObject CreateTile(int code)
        {
            var tile = Instantiate(tileEastArrow);
            tile.GetComponent<Tile>().SetTile(code, simulationManager);
            return tile;
        }
    }
}
