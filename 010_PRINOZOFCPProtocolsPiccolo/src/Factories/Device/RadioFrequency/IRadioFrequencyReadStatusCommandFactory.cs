/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * RadioStatuses. It carries the command code and capability bit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    /// <summary>
    /// Referencing this interface produces a compiler warning that names the replacement call.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetStatusV1a instead.")]
    public interface IRadioFrequencyReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<RadioStatuses> CreateCommand();
    }
}
