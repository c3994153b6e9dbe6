using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AEC
{
    /// <summary>
    /// Defines the the modes for the NoiseReductionMode
    /// </summary>
    /// <seealso cref="StringEnumerationBase{NoiseReductionMode}" />
    public class NoiseReductionMode : StringEnumerationBase<NoiseReductionMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoiseReductionMode"/> class.
        /// </summary>
        public NoiseReductionMode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoiseReductionMode"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public NoiseReductionMode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets the off.
        /// </summary>
        public static NoiseReductionMode Off { get; } = new NoiseReductionMode("Off");

        /// <summary>
        /// Gets the autoswitching.
        /// </summary>
        public static NoiseReductionMode AutoSwitching { get; } = new NoiseReductionMode("AutoSwitching");

        /// <summary>
        /// Gets the monaural noise reduction.
        /// </summary>
        public static NoiseReductionMode MonauralNoiseReduction { get; } = new NoiseReductionMode("MonauralNoiseReduction");

        /// <summary>
        /// Gets the binaural noise reduction.
        /// </summary>
        public static NoiseReductionMode BinauralNoiseReduction { get; } = new NoiseReductionMode("BinauralNoiseReduction");
    }
}
