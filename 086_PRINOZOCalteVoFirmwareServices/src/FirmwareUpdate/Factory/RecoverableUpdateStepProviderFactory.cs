/*
 * Chooses the recoverable firmware update step provider for non-Piccolo devices: the dual-radio
 * provider when the platform is at least Platform8 and the protocol is Bluetooth capable, and the
 * plain provider in every other case.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Factory
{
    public class RecoverableUpdateStepProviderFactory : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // Support is only the inverse of IsPiccolo; no commands or components are checked
            // here.
            return !context.IsPiccolo;
        }

        public override Type ComponentType { get; } = typeof(IRecoverableFirmwareUpdateStepProvider);

        public override object CreateComponent(IDeviceContext context)
        {
            // The same inputs factory, built from context.DataAccess, goes to whichever provider
            // is chosen.
            var inputsFactory = new DefaultModelInputFactory(context.DataAccess);

            // Both conditions are needed; for example, a Platform8 device whose protocol is not
            // Bluetooth capable gets the plain provider.
            if (context.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Platform8) &&
                context.FirmwareProtocol.IsBluetoothCapable())
            {
                return new DualRadioRecoverableFirmwareUpdateStepProvider(inputsFactory);
            }

            return new RecoverableFirmwareUpdateStepProvider(inputsFactory);
        }
    }
}
