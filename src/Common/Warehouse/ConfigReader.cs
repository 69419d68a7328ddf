/*
 * Loads the warehouse configuration JSON, given as a path relative to StreamingAssets, into
 * WarehouseParameters and runs its validity checks before returning it.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Common.Warehouse
{
    public class ConfigReader
    {
        private string ConfigPath { get; set; }
        
        public ConfigReader(string pathToFile)
        {
            ConfigPath = pathToFile;
        }

        public WarehouseParameters ReadJsonConfig() 
        {
            var filePath = Path.Combine(Application.streamingAssetsPath, ConfigPath);
            var text = File.ReadAllText(filePath);
            var warehouseParameters = JsonConvert.DeserializeObject<WarehouseParameters>(text);

            // Validation is skipped and null is returned when the file holds a JSON null.
            warehouseParameters?.CheckParameterValidity();
            
            return warehouseParameters;
        } 
    }
}
