/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * INullResponse. It carries the command code and capability bit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    /// <summary>
    /// Any reference to this interface raises a compiler warning that names the service call to
    /// use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ExtendPairableModeV1 instead.")]
    public interface IRadioFrequencyExtendPariableModeCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
