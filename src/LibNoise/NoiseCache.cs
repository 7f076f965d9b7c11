/*
 * Precomputes an input module over a WorldSize by WorldSize grid at y = 0 and answers lookups from
 * that table. CacheData must run before GetValue, which reads Data.
 */
using System;
using UnityEngine;
//So we can 'new System.Random()' -- screw you Unity!
using Random = System.Random;

namespace LibNoise
{
    public class NoiseCache : IModule
    {
        public IModule Input;
        public int WorldSize;

        double[,] Data;

        public void CacheData()
        {
            Data = new double[WorldSize, WorldSize];
            for (int x = 0; x < WorldSize; x++)
            {
                for (int z = 0; z < WorldSize; z++)
                {
                    Data[x, z] = Input.GetValue(x, 0, z);
                }
            }
        }

        public double GetValue(double x, double y, double z)
        {
            // y is ignored and x and z are truncated to a cell, so (3.7, 0, 5.2) reads Data[3,5].
            // Any point outside the grid returns 0.
            if (x < Data.GetLength(0) && x >= 0 && z >= 0 && z < Data.GetLength(1))
                return Data[(int)x, (int)z];
            return 0;
        }
    }
}
