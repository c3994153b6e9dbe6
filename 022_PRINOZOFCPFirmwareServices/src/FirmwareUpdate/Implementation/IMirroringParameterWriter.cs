/*
 * Declares an asynchronous writer that writes and commits digital instrument values; the read-only
 * check and verification are both on by default.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public interface IMirroringParameterWriter
    {
        Task WriteAndCommitValuesAsync( DigitalInstrumentValues instrumentValues, bool throwOnReadOnly = true, bool verify = true);
        /// <summary>
        /// Same as the first overload, but also takes a second IDigitalParameterAccess to
        /// synchronize with.
        /// </summary>
        Task WriteAndCommitValuesAsync( DigitalInstrumentValues instrumentValues, IDigitalParameterAccess synchronizeWithThisDigitalParameterAccess, bool throwOnReadOnly = true, bool verify = true);
    }
}
