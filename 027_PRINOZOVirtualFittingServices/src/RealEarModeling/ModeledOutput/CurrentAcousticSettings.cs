/*
 * Immutable holder for three integer values (output, gain and slope), set once in the constructor.
 */
using System;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    public class CurrentAcousticSettings
    {
        public CurrentAcousticSettings(int output, int gain, int slope)
        {
            Output = output;
            Gain = gain;
            Slope = slope;
        }

        public int Output { get; }
        public int Gain { get; }
        public int Slope { get; }

        /// <summary>
        /// Invariant culture keeps the format fixed, so output 5, gain 10 and slope 2 always give
        /// "5/10/2".
        /// </summary>
        public override string ToString() => 
            FormattableString.Invariant($"{Output}/{Gain}/{Slope}");
    }
}
