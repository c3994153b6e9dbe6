using System;

namespace ProFit.Framework.Communications.Exceptions
{
    /// <summary>
    /// Attempted to Reset Aid Side
    /// </summary>
    public class ResetAidSideFailureException : Exception
    {
        /// <summary>
        /// Exception for Reset Aid Sides
        /// </summary>
        public ResetAidSideFailureException()
            : base()
        {
        }
    }

    /// <summary>
    /// Exception for Device not ready to be fit.
    /// </summary>
    public class DeviceIsNotReadyToBeFitException : Exception
    {
        /// <summary>
        /// Exception for Device not ready to be fit.
        /// </summary>
        public DeviceIsNotReadyToBeFitException()
            : base()
        {
        }
    }
}
