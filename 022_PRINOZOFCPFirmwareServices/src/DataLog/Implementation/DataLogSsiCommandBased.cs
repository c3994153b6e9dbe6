/*
 * Drives the data log through the SSI data log command, which is fetched from the protocol on each
 * call. Clearing resets the log and then records the current UTC time in the
 * MDA_DataLogClearedTime parameter. Enabling and disabling go straight to the command.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.DataLog.Implementation
{
    /// <summary>
    /// This feature will attempt to read the data log command when implemented
    /// </summary>
    public class DataLogSsiCommandBased : IDataLog
    {
        /// <summary>
        /// The constructor does not assign this field. Only ClearAsync uses it, so EnableAsync and
        /// DisableAsync work without it.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;
        private readonly IProtocol _protocol;

        public DataLogSsiCommandBased(IProtocol protocol)
        {
            _protocol = protocol;
        }

        /// <summary>
        /// If ResetAsync throws, the cleared time is not written.
        /// </summary>
        public async Task ClearAsync()
        {
            // Reset the data log
            await _protocol.GetComponent<IDataLogCommand>().ResetAsync().ConfigureAwait(false);

            //Reset the cleared log parameter
            DigitalInstrumentValues nonDefaultParameters = new DigitalInstrumentValues(
                new Dictionary<ParameterIdentifier, object?>
                {
                    ["MDA_DataLogClearedTime"] = new DateTimeOffset(DateTime.UtcNow)
                });

            // CommitWritesAsync follows WriteValues, so the timestamp is committed before
            // ClearAsync completes.
            _digitalParameterAccess.WriteValues(nonDefaultParameters, MirroredParameterOption.Recommended);
            await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }

        public async Task EnableAsync()
        {
            // Enable the data log
            await _protocol.GetComponent<IDataLogCommand>().EnableAsync().ConfigureAwait(false);
        }

        public async Task DisableAsync()
        {
            // Disable the data log
            await _protocol.GetComponent<IDataLogCommand>().DisableAsync().ConfigureAwait(false);
        }
    }
}
