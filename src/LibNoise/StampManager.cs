/*
 * Keeps a global dictionary that maps names to terrain stamp grids loaded from the game's
 * Data/Stamps folder. LoadStamps replaces the dictionary and fills it from image and raw height
 * files at the folder's top level. UnloadStamps clears and drops it, after which lookups such as
 * StampHeightInput's find nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace LibNoise
{
    public static class StampManager
    {
        public static Dictionary<string, StampData> AllStamps;

        public static void UnloadStamps()
        {
            if (AllStamps != null)
            {
                AllStamps.Clear();
                AllStamps = null;
            }
        }

        public static void LoadStamps()
        {
            // A new dictionary replaces any earlier one, so reloading drops stamps whose files are
            // gone.
            AllStamps = new Dictionary<string, StampData>();

            List<string> fileExtensionsAllowed = new List<string>() { ".jpg", ".tga", ".png", ".raw", ".r16" };

            // Path.GetExtension keeps the dot and its case, and List.Contains compares exactly.
            // Only lowercase listed extensions match, so hill.PNG is skipped.
            List<string> stampPaths = Directory.GetFiles(Utils.GetGameDir("Data/Stamps"), "*.*", SearchOption.TopDirectoryOnly).Where(s => fileExtensionsAllowed.Contains(Path.GetExtension(s))).ToList();

            for (int i = 0; i < stampPaths.Count; i++)
            {
                string fileName = Path.GetFileName(stampPaths[i]);
                fileName.Remove(fileName.IndexOf('.'));
                // Files named with .raw or .r16 go through the raw height loader. All other files
                // go through texture loading and conversion.
                if (fileName.Contains(".raw") || fileName.Contains(".r16"))
                {
                    // Keys are stored lowercased, and StampHeightInput lowercases its names to
                    // match.
                    AllStamps[fileName.ToLower()] = new StampData(Utils.LoadHeightMapRAWAsStampData(Utils.GetGameDir("Data/Stamps") + "/" + fileName));
                }
                else
                {

                    AllStamps[fileName.ToLower()] = new StampData(Utils.ConvertDTMToTerrainStampData(Utils.LoadTexture(Utils.GetGameDir("Data/Stamps") + "/" + fileName)));
                }
            }
        }

        /// <summary>
        /// Wraps one stamp's height grid. Data may be null, which StampHeightInput treats as no
        /// stamp.
        /// </summary>
        public class StampData
        {
            public float[,] Data;

            public StampData(float[,] _data)
            {
                Data = _data;
            }
        }
    }
}
