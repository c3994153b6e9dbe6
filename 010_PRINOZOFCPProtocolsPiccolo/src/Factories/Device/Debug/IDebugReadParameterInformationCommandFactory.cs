/*
 * Declares an obsolete factory contract for a command returning ParameterDebugInformation for one
 * parameter. The parameter is addressed by context id and then parameter id, both int.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetParameterInfoV1 instead.")]
    public interface IDebugReadParameterInformationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ParameterDebugInformation> CreateCommand( int contextId, int parameterId );
    }
}
