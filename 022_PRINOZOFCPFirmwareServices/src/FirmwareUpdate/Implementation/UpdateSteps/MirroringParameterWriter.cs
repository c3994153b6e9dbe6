/*
 * Writes parameter values, mirrored parameters included, to the wrapped parameter access,
 * optionally applies the same writes to a second access, and then commits only the wrapped one.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class MirroringParameterWriter : IMirroringParameterWriter
    {
        private readonly IDigitalParameterAccess _wrappedParameterAccess;

        public MirroringParameterWriter(IDigitalParameterAccess wrappedParameterAccess)
        {
            _wrappedParameterAccess = wrappedParameterAccess.ThrowIfNull(nameof(wrappedParameterAccess));
        }

        public Task WriteAndCommitValuesAsync(
            DigitalInstrumentValues instrumentValues,
            bool throwOnReadOnly = true,
            bool verify = true)
        {
            // Passing null for the second access means only the wrapped access is written.
            return WriteAndCommitValuesAsync(instrumentValues, null, throwOnReadOnly, verify);
        }

        public Task WriteAndCommitValuesAsync(
            DigitalInstrumentValues instrumentValues,
            IDigitalParameterAccess synchronizeWithThisDigitalParameterAccess,
            bool throwOnReadOnly = true,
            bool verify = true)
        {
            // WriteValues is called synchronously, so both writes are issued before the commit
            // begins; the second access receives the values but is not committed here.
            _wrappedParameterAccess.WriteValues(instrumentValues, MirroredParameterOption.WriteMirroredParameters, throwOnReadOnly);
            if (synchronizeWithThisDigitalParameterAccess != null)
            {
                synchronizeWithThisDigitalParameterAccess.WriteValues(
                    instrumentValues,
                    MirroredParameterOption.WriteMirroredParameters,
                    throwOnReadOnly);
            }

            // The returned task is the wrapped access's commit, with verify passed through to it.
            return _wrappedParameterAccess.CommitWritesAsync(verify);
        }
    }
}
