/*
 * Fetches eight bytes of RSSI results through NFMI parent command 0x26 and sub-command 0x09,
 * sending an empty payload. Any response that is not exactly eight bytes long is rejected with
 * InvalidDataException. The sub-command executor is injected and is not disposed by this type. The
 * command reports itself available only when the capability set contains NfmiGetRssiResults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class GetRssiResultsCommand : IGetRssiResultsCommand, ICapabilityDependentCommand
    {
        public const byte NfmiParentCommandCode = 0x26;

        public const byte GetRssiResultsSubCommandCode = 0x09;

        [NeedsDependency]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2213:DisposableFieldsShouldBeDisposed",
            Justification = "Not owned by this type")]
        private readonly IExecuteSubCommand _subCommandExecutor = null;

        public byte[] GetRssiResults()
        {
            byte[] result = _subCommandExecutor.ProcessCommand(
                                                   NfmiParentCommandCode,
                                                   GetRssiResultsSubCommandCode,
                                                   Array.Empty<byte>(),
                                                   8);
            // The null check comes before the length check, so Length is never read on a null
            // result.
            result.ThrowIfNull(nameof(result));
            if (result.Length != 8)
            {
                throw new InvalidDataException("GetRssiResultsCommand: Data returned from the device was not in the correct format");
            }

            // The eight bytes are returned raw, and interpreting them is left to the caller.
            return result;
        }

        public bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiGetRssiResults);
        }
    }
}
