using System.IO;

namespace PRINOZO.FCP.Protocols.Commands
{
    /// <summary>Extensions for the <see cref="IHasWriteErrorOccurredStatus"/>.</summary>
    public static class HasWriteErrorOccurredStatusExtensions
    {
        /// <summary>
        /// Causes exceptions to be thrown when EEPROM write errors are detected.
        /// </summary>
        public static bool EnableEepromWriteErrorException = true;

        /// <summary>
        /// Throws an exception is a write error occurred.
        /// </summary>
        public static void ThrowIfWriteErrorOccurred(this IHasWriteErrorOccurredStatus hasWriteErrorOccurredStatus)
        {
            // The switch is a static field shared by the whole process, so turning it off stops
            // this throw for every caller.
            if (hasWriteErrorOccurredStatus.HasWriteErrorOccurred && EnableEepromWriteErrorException)
            {
                throw new IOException("A firmware write error has occurred.");
            }
        }
    }
}
