/*
 * Declares a trim write whose value is split into an unsigned low byte and a signed high byte. The
 * awaitable call gives no result, and the built command is typed with INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteAdcOffsetTrim0Channel0Drive2V1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteAdcOffsetTrim0Channel0Drive2Async(
            byte trimLsb,
            sbyte trimMsb);

        IPiccoloCommand<INullResponse> CreateCommand(
            byte trimLsb,
            sbyte trimMsb);
    }
}
