/*
 * Declares the V2 feature run, which takes UiExecFeatureV2Flags with the same feature id and
 * argument byte. Unlike V1 and V1a, both of its forms return an IUiExecFeatureV2Response carrying
 * a return code and a request id.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiExecFeatureV2Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IUiExecFeatureV2Response> ExecFeatureAsync(
            UiExecFeatureV2Flags flags,
            FeatureIds featureId,
            byte featureArg);

        IPiccoloCommand<IUiExecFeatureV2Response> CreateCommand(
            UiExecFeatureV2Flags flags,
            FeatureIds featureId,
            byte featureArg);
    }
}
