/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * INullResponse. Implementers also meet the command code and capability bit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetHighSpeedModeV1 instead.")]
    public interface IRadioFrequencySetHighSpeedModeCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
