/*
 * Declares an obsolete factory contract for a command returning DebugEnumInformation for one enum
 * item, addressed by context, parameter and item index.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetEnumInfoV1 instead.")]
    public interface IDebugReadEnumInformationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// All three indices are int, so the compiler does not check their order.
        /// </summary>
        IPiccoloCommand<DebugEnumInformation> CreateCommand( int contextIndex
                                                           , int parameterIndex
                                                           , int enumItemIndex );
    }
}
