/*
 * Declares a capabilities read with no parameters whose result is an ISet<int>, so the source
 * types come back as plain integers without duplicates rather than as an enum.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<ISet<int>> GetAccessoryStreamingSourceTypeCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
