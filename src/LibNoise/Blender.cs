/*
 * Blends two source modules using a control module's output as the weight. The control value is
 * rescaled from LowerBound..UpperBound, and the result is interpolated either linearly or with a
 * smooth step.
 */
using System;
using UnityEngine;
//So we can 'new System.Random()' -- screw you Unity!
using Random = System.Random;

namespace LibNoise
{
    public class Blender : IModule
    {
        public IModule ControlModule;
        public IModule SourceModuleLower;
        public IModule SourceModuleUpper;
        public float UpperBound = 1;
        public bool SmoothStep;
        public float LowerBound;

        public double GetValue(double x, double y, double z)
        {
            float alpha = (float)ControlModule.GetValue(x, y, z);
            // If UpperBound does not exceed LowerBound, the raw control value is used as the
            // weight. For example, bounds 0.2 and 0.6 map a control value of 0.4 to 0.5. Both
            // Unity interpolators clamp the weight to 0..1.
            if (UpperBound - LowerBound > 0)
            {
                alpha -= LowerBound;
                alpha /= (UpperBound - LowerBound);
            }
            return !SmoothStep ? Mathf.Lerp((float)SourceModuleLower.GetValue(x, y, z), (float)SourceModuleUpper.GetValue(x, y, z), alpha) :
                Mathf.SmoothStep((float)SourceModuleLower.GetValue(x, y, z), (float)SourceModuleUpper.GetValue(x, y, z), alpha);
        }

        public enum LerpStyles
        {
            Linear,
            SmoothStep
        }
    }
}
