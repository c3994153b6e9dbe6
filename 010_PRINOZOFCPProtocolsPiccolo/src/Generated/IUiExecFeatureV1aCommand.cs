/*
 * Declares the V1a feature run, which matches V1 except that its flags are UiExecFeatureV1aFlags.
 * Because the two flag types are distinct, V1 flags cannot be passed here without conversion, and
 * no result comes back.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiExecFeatureV1aCommand : IIsSupportedCommand
    {
        System.Threading.Tasks.Task ExecFeatureAsync(
            UiExecFeatureV1aFlags flags,
            FeatureIds featureId,
            byte featureArg);

        IPiccoloCommand<INullResponse> CreateCommand(
            UiExecFeatureV1aFlags flags,
            FeatureIds featureId,
            byte featureArg);
    }
}
