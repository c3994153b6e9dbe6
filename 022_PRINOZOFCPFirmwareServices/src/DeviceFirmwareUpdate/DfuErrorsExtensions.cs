using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Runtime.CompilerServices;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Adds additional methods and resources to DfuErrors.
    /// </summary>
    public static class DfuErrorsExtensions
    {
        /// <summary>
        /// Gets a value indicating if the error is an error that could be due to bitstream content being faulty if the
        /// bitstream was produced using differential generation, such that the bitstream cannot  be verified of
        /// completeness.
        /// </summary>
        /// <param name="error">The error to consider.</param>
        /// <returns>True if the error is one that can be due to bitstream content error.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetIsPossibleDifferentialBitstreamContentError(this DfuErrors error) => error switch
        {
            DfuErrors.BadNvmTargetId => true,
            DfuErrors.BadNvmAddress => true,
            DfuErrors.BadBitstream => true,
            _ => false
        };
    }
}
