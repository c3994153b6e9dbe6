using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Reads and writes the adaptive tuning offset and compression ratio parameters of every adaptive environment.
    /// </summary>
    public interface IAdaptiveTuningParametersAccessor
    {
        void SetOffset(AdaptiveTuningEnvironment environment, AdaptiveTuningGain gain, int channel, double offset);

        bool SetCompressionRatio(AdaptiveTuningEnvironment environment, int channel, double compressionRatio);

        double GetDefaultOffset(AdaptiveTuningEnvironment environment, AdaptiveTuningGain gain, int channel);

        /// <summary>
        /// Calls <paramref name="toDo"/> for each environment with whether its compression ratio and its gain at the
        /// compression kneepoints may be updated.
        /// </summary>
        void LoopThroughAdaptiveTuningEnvironments(Action<AdaptiveTuningEnvironment, bool, bool> toDo);

        ReadOnlyModeledInstrumentValues Serialize();
    }
}
