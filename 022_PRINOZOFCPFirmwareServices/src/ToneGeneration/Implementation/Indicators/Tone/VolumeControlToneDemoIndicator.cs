using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    /// <summary>
    /// Tone demo indicator for volume control devices. It has a single channel, and the master
    /// enable is assumed rather than read.
    /// </summary>
    public class VolumeControlToneDemoIndicator : CommonToneDemoIndicatorV1
    {
        /// <summary>
        /// The form the V1 indicator factory calls: the indicator, its tone and tone index parameters (the group is
        /// offered only where the aid has both) and whether the aid has the third generation of indicators, which no
        /// read here depends on. The unique tone is on.
        /// </summary>
        public VolumeControlToneDemoIndicator(Indicator indicator, ParameterIdentifier toneParameterId, ParameterIdentifier toneIndexParameterId,
            bool hasGen3Indicators, ICategorizedLogger logger = null)
                : base(indicator, toneParameterId, access => true, access => true, access => 0,
                    new ParameterIdentifier?[] { toneIndexParameterId }, logger: logger)
        {}

        protected override bool TryGetToneGenMasterEnableValue(IDigitalParameterAccess access, out bool isToneDemoEnabled)
        {
            // There is no master enable parameter to read here, so the demo is always reported as
            // enabled.
            isToneDemoEnabled = true;
            return true;
        }

        protected override bool TryGetToneGenSinewaveEnableValue(IDigitalParameterAccess access, out bool isSineGenEnabled)
        {
            return access.TryReadValue(ParameterIdentifier.SineGenerator_01_Enable, out isSineGenEnabled);
        }


        protected override bool TryGetToneGeneratorToneIndexAndChannel(IDigitalParameterAccess access, bool isSineGenEnabled, out int toneIndex, out int channel)
        {
            // The sine frequency is the tone index when the sine generator is on. Otherwise the
            // noise preset is used.
            var toneIndexParameterId = isSineGenEnabled
                ? ParameterIdentifier.SineGenerator_01_Frequency
                : ParameterIdentifier.NoiseGenerator_01_User_Preset;
            // This uses ReadValue rather than TryReadValue, so a missing parameter throws instead
            // of returning false.
            toneIndex = access.ReadValue<byte>(toneIndexParameterId);
            channel = 0;
            return true;
        }

        protected override bool TryGetMaximumToneIndex(IDigitalParameterAccess access, bool isSinegenEnabled, out int maximumToneIndex)
        {
            return access.TryGetMaxValue(
                isSinegenEnabled ? ParameterIdentifier.SineGenerator_01_Frequency : ParameterIdentifier.NoiseGenerator_01_User_Preset,
                out maximumToneIndex);
        }

        protected override bool TrySetToneIndex(IDigitalParameterAccess access, int toneIndex)
        {
            // The target follows the sine generator enable state, as in the read methods above,
            // when the sine frequency parameter exists. The value is truncated to a byte, so a
            // tone index of 300 is written as 44.
            var isSineGenEnabled = TryGetToneGenSinewaveEnableValue(access, out var sineEnabled) && sineEnabled;
            var parameterOfInterest = isSineGenEnabled && access.AvailableSimpleParameterNames.Contains(ParameterIdentifier.SineGenerator_01_Frequency)
                ? ParameterIdentifier.SineGenerator_01_Frequency
                : ParameterIdentifier.NoiseGenerator_01_User_Preset;
            return access.TryWriteValue(parameterOfInterest, (byte)toneIndex);
        }

        protected override bool TryGetMaximumChannel(IDigitalParameterAccess access, out int maximumChannel)
        {
            maximumChannel = 0;
            return true;
        }

        protected override bool TrySetChannel(IDigitalParameterAccess access, int channel)
        {
            // Only channel 0 exists. Any other channel is rejected without touching the device.
            if (channel != 0) return false;
            
            return true;
        }
    }
}
