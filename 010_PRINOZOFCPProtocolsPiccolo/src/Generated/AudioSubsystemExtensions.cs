
/*
 * Turns a get-control-flags response into the combined flag value that the set-control-flags
 * command type uses.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Conversion helpers for audio subsystem responses
    /// </summary>
    public static class AudioSubSystemExtensions
    {
        public static AudSetControlFlagsV1ControlFlags ToControlFlags(this IAudGetControlFlagsV1Response response)
        {
            // Starts from None, so a response with all four booleans false yields None.
            var flags = AudSetControlFlagsV1ControlFlags.None;
            if (response.ForceDirectionalityCheck)
            {
                // Each true boolean adds its own flag; ForceIndicatorLevel and InhibitAudioOutput
                // both true yields exactly those two.
                flags |= AudSetControlFlagsV1ControlFlags.ForceDirectionalityCheck;
            }

            if (response.ForceIndicatorLevel)
            {
                flags |= AudSetControlFlagsV1ControlFlags.ForceIndicatorLevel;
            }

            if (response.InhibitAudioOutput)
            {
                flags |= AudSetControlFlagsV1ControlFlags.InhibitAudioOutput;
            }

            if (response.InhibitDtmfDetection)
            {
                flags |= AudSetControlFlagsV1ControlFlags.InhibitDtmfDetection;
            }

            // Only these four flags can appear in the result.
            return flags;
        }
    }
}
