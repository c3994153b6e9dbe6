/*
 * Declares a write of the set identity resolving key, named sirk, as a read-only byte list. It has
 * the same shape as the identity resolving key write and returns no data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteProvisionedSetIdentityResolvingKeyV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteProvisionedSetIdentityResolvingKeyAsync(
            IReadOnlyList<byte> sirk);

        IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<byte> sirk);
    }
}
