/*
 * Declares an obsolete factory contract for an argument-free command whose result is typed
 * ImuControlFlags, from the InertialMeasurementUnit namespace.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetControlFlagsV1 instead.")]
    public interface IImuGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ImuControlFlags> CreateCommand();
    }
}
