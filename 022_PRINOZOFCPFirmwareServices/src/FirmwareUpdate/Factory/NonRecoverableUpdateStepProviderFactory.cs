/*
 * Device component factory for INonRecoverableFirmwareUpdateStepProvider. It reports no support
 * for devices whose context has IsPiccolo set. Otherwise it builds the dual-radio provider when
 * the platform is at least Roxo4 and the protocol is Bluetooth capable, and the plain provider in
 * every other case.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory
{
    public class NonRecoverableUpdateStepProviderFactory : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return !context.IsPiccolo;
        }

        public override object CreateComponent(IDeviceContext context)
        {
            if (context.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Roxo4) && context.FirmwareProtocol.IsBluetoothCapable())
            {
                return new DualRadioNonRecoverableFirmwareUpdateStepProvider();
            }

            return new NonRecoverableFirmwareUpdateStepProvider();
        }

        public override System.Type ComponentType { get; } = typeof(INonRecoverableFirmwareUpdateStepProvider);
    }
}
