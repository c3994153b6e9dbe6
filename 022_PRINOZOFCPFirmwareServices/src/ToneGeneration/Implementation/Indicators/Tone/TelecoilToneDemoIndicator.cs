/*
 * Tone demo indicator for switching to telecoil, playing a fixed 1000 Hz tone. Its level is read
 * from the indicator level parameter of the first memory configured for telecoil. That memory is
 * found by scanning the available preset indices for an environment code accepted as telecoil, and
 * the level is read once and then cached.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    public class TelecoilToneDemoIndicator : CommonDemoIndicatorV1
    {
        private const int FrequencyHz = 1000;

        /// <summary>
        /// Only these four environment codes count as telecoil memories.
        /// </summary>
        private static bool IsTelecoilMemoryEnvironment(uint environment) =>
            environment == 9 || environment == 12 || environment == 13 || environment == 30;

        private readonly string _indicatorLevelParameterName;

        /// <summary>
        /// Indices are checked in the order AvailablePresetIndices gives them, and presets without
        /// the environment parameter are skipped. E.g. if preset 2 holds code 12 and preset 3 holds
        /// 30, the result is 2; if none match, preset 1 is used.
        /// </summary>
        private int MemoryIndexForTelecoil
        {
            get
            {
                var telecoilMemoryIndices = ParameterAccess.AvailablePresetIndices.Where(ix =>
                {
                    var environmentIdentifier = new ParameterIdentifier("MDA_MemoryEnvironment", ix);
                    return ParameterAccess.Contains(environmentIdentifier) && IsTelecoilMemoryEnvironment(ParameterAccess.ReadValue<uint>(environmentIdentifier));
                }).ToArray();

                return telecoilMemoryIndices.Any() ? telecoilMemoryIndices.First() : 1;
            }
        }

        /// <summary>
        /// Filled on the first read of Level and never refreshed, so later changes to the device's
        /// level value are not seen by this instance.
        /// </summary>
        private double? _level;

        private double Level => _level ?? (_level = ParameterAccess.ReadValue<double>(new ParameterIdentifier(_indicatorLevelParameterName, MemoryIndexForTelecoil))).Value;

        /// <summary>
        /// Both parameters are associated without a preset index, though the reads use the telecoil
        /// memory's index.
        /// </summary>
        public TelecoilToneDemoIndicator(string indicatorLevelParameterName, ICategorizedLogger logger = null)
            : base(Indicator.TelecoilOn, new ParameterIdentifier? [] {
                    new ParameterIdentifier("MDA_MemoryEnvironment"),
                    new ParameterIdentifier(indicatorLevelParameterName)
                }, logger)
        {
            ArgumentValidationService.Common.ValidateStringArgument(indicatorLevelParameterName, nameof(indicatorLevelParameterName));
            _indicatorLevelParameterName = indicatorLevelParameterName;
        }

        protected override DemoIndicatorParametersV1 CreateDemoIndicatorParameters()
        {
            // Every field except the level is fixed; the channel is set to 1 explicitly in
            // addition to the frequency mapper.
            return new DemoIndicatorParametersV1(freq => DspChannelMap.DspChannelSet.ChannelIndexForFrequency(freq))
            {
                Tone = new PRINOZO.Common.ComponentFramework.Data.Tone(FrequencyHz, Level),
                IsSineGeneratorEnabled = true,
                IsUniqueToneIndicatorEnabled = true,
                ToneIndex = 1,
                PulseCount = 0,
                IsIndicatorEnabled = true,
                IsToneIndicatorEnabled = true,
                ChannelIndex = (byte)1
            };
        }
    }
}
