/*
 * Returns the larger of the two source modules' outputs at each point. Both outputs are narrowed
 * to float before they are compared.
 */
using System;
using System.Linq;
using UnityEngine;
//So we can 'new System.Random()' -- screw you Unity!
using Random = System.Random;

namespace LibNoise
{
    public class MaxValue : IModule
    {
        public IModule SourceModule1;
        public IModule SourceModule2;

        public double GetValue(double x, double y, double z)
        {
            return Mathf.Max((float)SourceModule1.GetValue(x, y, z), (float)SourceModule2.GetValue(x, y, z));
        }
    }
}
