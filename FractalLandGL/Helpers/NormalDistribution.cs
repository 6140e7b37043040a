using System;
using System.Linq;

namespace FractalLandGL.Helpers
{
    /// <summary>
    /// This class is just used to generate random variables drawn from the normal distribution. Makes the terrain a little more interesting.
    /// </summary>
    internal static class NormalDistribution
    {
        static Random rnd = new Random();
        /// <summary>
        /// Box-Muller transform: two uniform draws give one standard normal value, which is then
        /// scaled by stdDev and shifted by mean.
        /// </summary>
        public static double GetGaussianRandomVariable(double mean, double stdDev)
        {
            //Generate Two Random Variables.
            double U = rnd.NextDouble();
            double V = rnd.NextDouble();

            //Forumulate Standard Normal Distribution.
            double standardNormal = Math.Sqrt(-2 * Math.Log(U)) * Math.Sin(2 * Math.PI * V);

            //Create and return Gaussian Random Variable.
            return mean + stdDev * standardNormal;
        }
    }
}
