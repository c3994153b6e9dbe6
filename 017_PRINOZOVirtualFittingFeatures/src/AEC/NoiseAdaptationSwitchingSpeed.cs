using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AEC
{
    /// <summary>
    /// Defines the the modes for the NoiseAdaptationSwitchingSpeed
    /// </summary>
    /// <seealso cref="StringEnumerationBase{NoiseAdaptationSwitchingSpeed}" />
    public class NoiseAdaptationSwitchingSpeed : StringEnumerationBase<NoiseAdaptationSwitchingSpeed>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoiseAdaptationSwitchingSpeed"/> class.
        /// </summary>
        public NoiseAdaptationSwitchingSpeed()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoiseAdaptationSwitchingSpeed"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public NoiseAdaptationSwitchingSpeed(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets None
        /// </summary>
        public static NoiseAdaptationSwitchingSpeed None { get; } = new NoiseAdaptationSwitchingSpeed("None");

        /// <summary>
        /// Gets Slow
        /// </summary>
        public static NoiseAdaptationSwitchingSpeed Slow { get; } = new NoiseAdaptationSwitchingSpeed("Slow");

        /// <summary>
        /// Gets Medium
        /// </summary>
        public static NoiseAdaptationSwitchingSpeed Medium { get; } = new NoiseAdaptationSwitchingSpeed("Medium");

        /// <summary>
        /// Gets Fast
        /// </summary>
        public static NoiseAdaptationSwitchingSpeed Fast { get; } = new NoiseAdaptationSwitchingSpeed("Fast");
    }
}
