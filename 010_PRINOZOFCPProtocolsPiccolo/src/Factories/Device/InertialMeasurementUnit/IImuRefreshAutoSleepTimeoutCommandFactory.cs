/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * INullResponse. Implementers must also meet the IHasCommandCode and IHasCapabilityBit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    /// <summary>
    /// Using this interface produces a compiler warning that names the replacement call.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.RefreshAutoSleepTimeoutV1 instead.")]
    public interface IImuRefreshAutoSleepTimeoutCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
