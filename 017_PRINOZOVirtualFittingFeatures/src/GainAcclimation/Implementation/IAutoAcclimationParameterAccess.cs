using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    /// <summary>
    /// Provides access to parameters in <see cref="GainAcclimationFeature"/>.
    /// </summary>
    /// <seealso cref="IGainAcclimationSerialization" />
    public interface IAutoAcclimationParameterAccess : IGainAcclimationSerialization
    {
        /// <summary>
        /// Gets or sets the step counter parameter value.
        /// </summary>
        int StepCounter { get; set; }

        /// <summary>
        /// Gets or sets the step timestamp parameter value.
        /// </summary>
        TimeSpan StepTimeSpan { get; set; }

        /// <summary>
        /// Sets the gain offsets.
        /// </summary>
        /// <param name="value">The gain offset.</param>
        void SetGainOffsets(double[] value);

        /// <summary>
        /// Gets the gain offset.
        /// </summary>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>The gain offset for the given index.</returns>
        double GetGainOffset(int channelIndex);

        /// <summary>
        /// Gets the vector flag.
        /// </summary>
        /// <param name="vectorIndex">Index of the vector.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>The vector flag for the given indexes.</returns>
        bool GetVectorFlag(int vectorIndex, int channelIndex);

        /// <summary>
        /// Sets the vector flag.
        /// </summary>
        /// <param name="vectorIndex">Index of the vector.</param>
        /// <param name="value">The value.</param>
        void SetVectorFlag(int vectorIndex, bool[] value);

        /// <summary>
        /// Gets the number of supported steps.
        /// </summary>
        int NumberOfSupportedSteps { get; }

        /// <summary>
        /// Gets the identifier for the step duration parameter.
        /// </summary>
        ParameterIdentifier StepDurationParameterIdentifier { get; }
    }
}
