using System;
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    /// <summary>
    /// A gain stage that offsets the detected level of broadband input by the compressor time
    /// constants.
    /// </summary>
    public interface IMecGainStageOffsetProvider
    {
        /// <summary>
        /// The offset per channel; null when none is applied.
        /// </summary>
        IReadOnlyList<double> CompressorTimeConstantOffset { get; }

        /// <summary>
        /// No offset is applied until the returned object is disposed.
        /// </summary>
        IDisposable SuppressApplyingCompressorTimeConstantOffset();
    }
}
