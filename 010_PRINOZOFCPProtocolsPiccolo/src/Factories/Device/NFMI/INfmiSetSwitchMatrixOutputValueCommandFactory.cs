/*
 * Declares how to get a Piccolo command that drives one output pin to a boolean value. Its
 * response is typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetSwmOutputValueV1 instead.")]
    public interface INfmiSetSwitchMatrixOutputValueCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// pinNumber is a plain int with no range given here. The implementation decides which pin
        /// numbers are valid.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(int pinNumber, bool pinValue);
    }
}
