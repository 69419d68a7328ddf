/*
 * Describes the top-level input JSON, which names the warehouse config file and an optional
 * directory for statistics output, and checks that the referenced directories exist.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

namespace Common.Warehouse
{
    public class InputOutput
    {
        /// <summary>
        /// Json.NET throws during deserialization if ConfigFile is missing.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string ConfigFile { get; set; }      // path to config relative to Application.streamingAssetpath

        public string StatsDirectory { get; set; }  // absolute path to directory

        public void CheckValidityFromJson()
        {
            // Only the folder holding the config is checked; a missing config file surfaces later,
            // when ConfigReader reads it.
            var configPath = Path.Combine(Application.streamingAssetsPath, ConfigFile);
            
            // Check existence of directory
            if (!Directory.Exists(Path.GetDirectoryName(configPath)))
            {
                throw new Exception("Directory provided in InputOutput.json does not exist: " + Path.GetDirectoryName(configPath));
            }

            if (StatsDirectory != null)
            {
                if (!Directory.Exists(StatsDirectory))
                {
                    throw new Exception("Directory provided in InputOutput.json does not exist: " + StatsDirectory);
                }
            }
        }
    }
}
