/*
 * Declares an identity resolving key write that takes the key as a read-only byte list. The
 * signature checks no length, and neither the call nor the built command returns data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteIdentityResolvingKeyV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteIdentityResolvingKeyAsync(
            IReadOnlyList<byte> irk);

        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> irk);
    }
}
