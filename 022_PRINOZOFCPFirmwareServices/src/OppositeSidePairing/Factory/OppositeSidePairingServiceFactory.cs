/*
 * Supplies the opposite-side pairing service as a device component. The support check requires a
 * BLE connection and the opposite-side serial number parameter. Creation wires the service with
 * that connection, a parameter provider, a refresh delegate taken from the protocol's programming
 * services, and the device log.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.OppositeSidePairing.Implementation;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing.Factory
{
    /// <summary>
    /// Makes the opposite-side pairing service for a Piccolo aid connected over BLE whose parameters hold the
    /// opposite side's serial number.
    /// </summary>
    public class OppositeSidePairingServiceFactory : DeviceComponentFactory
    {
        public override Type ComponentType => typeof(IOppositeSidePairingService);

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // Both conditions must hold. A parameter provider is built here only to read the
            // serial number identifier, and a new one is built again in CreateComponent.
            return GetBleDeviceConnection(context) != null
                   && context.AvailableParameters.Contains(new OppositeSidePairingParameterProvider(context.AvailableParameters).OppositeSideSerialNumberParameterIdentifier);
        }

        public override object CreateComponent(IDeviceContext context)
        {
            // Relies on IsComponentSupportedFor having returned true, because that check passes
            // only when the protocol is an IPiccoloProtocol with a BLE connection.
            return new OppositeSidePairingService(GetBleDeviceConnection(context), new OppositeSidePairingParameterProvider(context.AvailableParameters),
                ((IPiccoloProtocol)context.FirmwareProtocol).Services.Programming.Lpi.RefreshContextsV1, context.Log);
        }

        /// <summary>
        /// The as-cast gives null for a protocol that is not an IPiccoloProtocol, and the
        /// null-conditional stops there; a connection that is not an IBleDeviceConnection also
        /// comes back as null.
        /// </summary>
        private static IBleDeviceConnection GetBleDeviceConnection(IDeviceContext context) =>
            ((IComponentContainer)(context.FirmwareProtocol as IPiccoloProtocol))?.GetComponent<IDeviceConnection>() as IBleDeviceConnection;
    }
}
