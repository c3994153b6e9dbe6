/*
 * Reads the RC oscillator log in two exchanges of the same radio command 0x19 and sub-command
 * 0x06, each with an empty payload. The first exchange asks for one byte, which holds the number
 * of values. The second exchange asks for four bytes per value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class RadioGetRcOscillatorLogCommand : IRadioGetRcOscillatorLogCommand, ICapabilityDependentCommand
    {
        public static readonly byte ExecuteRadioCommandCode = 0x19;
        public static readonly byte GetRcOscillatorLogCommandCode = 0x06;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor = null;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger = null;

        public byte[] GetRcOscillatorLog()
        {
            byte[] numberOfValuesResponse = this._subCommandExecutor.ProcessCommand(ExecuteRadioCommandCode, GetRcOscillatorLogCommandCode, new byte[] { }, 1);

            // An empty first response counts as zero values, so the second call then asks for zero
            // bytes. For example, a first byte of 5 leads to a request for 20 bytes.
            int numberOfValues = (numberOfValuesResponse.Length > 0) ? numberOfValuesResponse[0] : 0;

            _logger.Debug(() => "Got RC Oscillator Log of size " + (numberOfValues * 4).ToString());
            // The second response is returned as received, with no length check.
            return this._subCommandExecutor.ProcessCommand(ExecuteRadioCommandCode, GetRcOscillatorLogCommandCode, new byte[] { }, numberOfValues * 4);
        }

        public virtual bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            // A null capability set yields false instead of throwing.
            return ((capabilities != null) && capabilities.Contains(Capability.RFGetOscillatorLogs));
        }
    }
}
