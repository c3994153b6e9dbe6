/*
 * Declares how to get a Piccolo command that writes ImuControlFlags and whose response is typed as
 * INullResponse. The command code and capability bit contracts come with it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetControlFlagsV1a instead.")]
    public interface IImuSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The boolean and the flags value travel together. The implementation decides which bits
        /// change and in which direction.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(bool setControlFlagsToOne, ImuControlFlags controlFlags);
    }
}
