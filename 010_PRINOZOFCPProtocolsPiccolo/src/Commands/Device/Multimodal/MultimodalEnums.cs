/*
 * Byte-backed enums for multimodal sampling and status.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    /// <summary>
    /// SamplesPerSecond = 0, SecondsPerSample = 1, Aperiodic = 2.
    /// </summary>
    public enum SamplingType : byte
    {
        SamplesPerSecond,
        SecondsPerSample,
        Aperiodic
    }

    [Flags]
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetStatusV1 instead.")]
    public enum MultimodalStatusFlags : byte
    {
        None = 0,
        /// <summary>
        /// Readiness is bit 0, so a value of 0x01 reads as IsMultimodalReady.
        /// </summary>
        IsMultimodalReady = 0x01
    }
}
