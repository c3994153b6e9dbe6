/*
 * Signals a bad-bitstream failure during a package transfer and can tell the handler to retry with
 * differential DFU turned off.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    public class BadBitstreamException : Exception
    {
        /// <summary>
        /// Stays false unless one of the two constructors that take the flag sets it to true.
        /// </summary>
        public bool MustRetryWithDifferentialDfuDisabled { get; }

        public BadBitstreamException()
        {
        }

        public BadBitstreamException(string message)
            : base(message)
        {
        }

        public BadBitstreamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public BadBitstreamException(string message, bool mustRetryWithDifferentialDfuDisabled)
            : base(message)
        {
            MustRetryWithDifferentialDfuDisabled = mustRetryWithDifferentialDfuDisabled;
        }

        public BadBitstreamException(string message, Exception innerException, bool mustRetryWithDifferentialDfuDisabled)
            : base(message, innerException)
        {
            MustRetryWithDifferentialDfuDisabled = mustRetryWithDifferentialDfuDisabled;
        }
    }
}
