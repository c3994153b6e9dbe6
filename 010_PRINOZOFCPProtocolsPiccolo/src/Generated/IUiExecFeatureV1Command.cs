/*
 * Declares a feature run command that takes UiExecFeatureV1Flags, a FeatureIds value and one
 * argument byte. The awaitable call gives no result, and the built command is typed with
 * INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiExecFeatureV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task ExecFeatureAsync(
            UiExecFeatureV1Flags flags,
            FeatureIds featureId,
            byte featureArg);

        IPiccoloCommand<INullResponse> CreateCommand(
            UiExecFeatureV1Flags flags,
            FeatureIds featureId,
            byte featureArg);
    }
}
