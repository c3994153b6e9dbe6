/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * ImuStatusFlags. Implementers must also meet the IHasCommandCode and IHasCapabilityBit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    /// <summary>
    /// Any reference to this interface raises a compiler warning whose text names the service call
    /// to use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetStatusV1 instead.")]
    public interface IImuReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ImuStatusFlags> CreateCommand();
    }
}
