/*
 * Provides the equalizer access component for a device. It is offered only when the firmware
 * protocol supports the firmware configuration command and both the first NVM and first RAM gain
 * parameters exist. Creating it reads the firmware configuration version and passes it to
 * EqualizerAccess, along with the common hearing aid configuration and the six parameter names.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.CalteVo.FirmwareServices.Equalizer
{
    public class EqualizerAccessFactory : DeviceComponentFactory
    {
        private const string RamGtk1 = "GainAtTK1inSpeechMusicMECO";
        private const string RamGtk2 = "GainAtTK2inSpeechMusicMECO";
        private const string RamGtk3 = "GainAtTK3inSpeechMusicMECO";
        private const string NvmGtk1 = "GTK1";
        private const string NvmGtk2 = "GTK2";
        private const string NvmGtk3 = "GTK3";

        public override Type ComponentType => typeof(IEqualizerAccess);

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // Only GTK1 of each triple is checked, so the GTK2 and GTK3 names are taken to be
            // present whenever GTK1 is.
            return context.FirmwareProtocol.IsComponentSupported<IFirmwareConfigurationCommand>() &&
                   context.AvailableParameters.Contains(NvmGtk1) &&
                   context.AvailableParameters.Contains(RamGtk1);
        }

        public override object CreateComponent(IDeviceContext context)
        {
            // The version is fetched on every CreateComponent call, not cached by the factory.
            var firmwareConfigurationVersion = context.FirmwareProtocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersion();
            return new EqualizerAccess(firmwareConfigurationVersion,
                                       HearingAidConfigurationFactory.Common,
                                       RamGtk1, RamGtk2, RamGtk3,
                                       NvmGtk1, NvmGtk2, NvmGtk3);
        }
    }
}
