/*
 * Builds the initial values of a simulated hearing aid's three threshold kneepoint parameters by
 * generating one set of soft thresholds and deriving the other two from it by fixed level offsets.
 * The parameter names come from a name provider keyed on the aid's firmware configuration version,
 * so only requested identifiers whose names match get a value and all others are absent from the
 * result. The modeled path calls the digital path and converts its result through the aid's
 * electro-acoustic model, so both paths give the same kneepoints.
 */
namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.Definition.FirmwareStructures;
    using Common.EAModel;
    using Common.EAModel.AcousticTranslations;
    using Common.Extensions.System;
    using Common.Parameters;
    using VirtualFitting.ComponentFramework.Utils;
    using VirtualFitting.DataAccess;
    using VirtualFitting.Features.AcousticOptions;

    /// <summary>
    /// Gives a simulated hearing aid its threshold kneepoints as the threshold kneepoint update service sets them
    /// for an acoustic, non-music program: the soft kneepoints generated at 50 dB, the moderate and loud ones the
    /// soft curve moved by the 15 and 30 dB to 65 and 80 dB (on Piccolo negated and rounded, so moved down).
    /// Other parameters are left to later providers.
    /// </summary>
    public class ThresholdKneepointSimulatingInitialParameterValueProvider : IInitialParameterValueProvider
    {
        /// <summary>
        /// Levels in dB; generated thresholds are shifted by the difference of each level from
        /// SoftLevel, and SoftLevel itself is also passed to the generator.
        /// </summary>
        private const int SoftLevel = 50;
        private const int ModerateLevel = 65;
        private const int LoudLevel = 80;

        private readonly IThresholdKneepointGenerator _thresholdKneepointGenerator;

        public ThresholdKneepointSimulatingInitialParameterValueProvider(IThresholdKneepointGenerator thresholdKneepointGenerator)
        {
            _thresholdKneepointGenerator = thresholdKneepointGenerator.ThrowIfNull(nameof(thresholdKneepointGenerator));
        }

        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // The names are looked up for this aid's firmware configuration version on every call.
            var nameProvider = new ThresholdKneepointParameterNameProvider(virtualHearingAid.FirmwareConfigurationVersion);
            var levelByName = new Dictionary<string, int>
            {
                [nameProvider.ThresholdKneepoint1ParameterName] = SoftLevel,
                [nameProvider.ThresholdKneepoint2ParameterName] = ModerateLevel,
                [nameProvider.ThresholdKneepoint3ParameterName] = LoudLevel
            };

            // Null names are filtered out before ContainsKey, which throws on a null key; a
            // duplicated identifier stays in the array and is simply written twice.
            var kneepointIdentifiers = parameterIdentifiers.Where(p => p.Name != null && levelByName.ContainsKey(p.Name)).ToArray();
            var values = new DigitalInstrumentValues();
            // With no kneepoint requested, an empty value set is returned without running the
            // generator or the quantizer.
            if (kneepointIdentifiers.Length == 0)
            {
                return values;
            }

            var isPiccolo = virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            // Generated once and shared by all three kneepoints.
            var softThresholds = GenerateSoftThresholds(virtualHearingAid);
            foreach (var identifier in kneepointIdentifiers)
            {
                // Gives 0 for the first kneepoint, 15 for the second and 30 for the third.
                var offsetFromSoft = levelByName[identifier.Name] - SoftLevel;
                // For a soft threshold of 12.4, Piccolo negates and rounds it to -12 and yields
                // -12, -27 and -42, while other platforms yield 12.4, 27.4 and 42.4; AwayFromZero
                // turns -12.5 into -13.
                values[identifier] = isPiccolo
                    ? softThresholds.Select(t => Math.Round(-t, MidpointRounding.AwayFromZero) - offsetFromSoft).ToArray()
                    : softThresholds.Select(t => t + offsetFromSoft).ToArray();
            }

            // Without a quantizer the raw values are returned, so fractional values can reach the
            // caller on platforms other than Piccolo.
            return digitalParameterValuesQuantizer == null ? values : digitalParameterValuesQuantizer.QuantizeValues(values);
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return GetInitialDigitalInstrumentValues(virtualHearingAid, parameterIdentifiers, digitalParameterValuesQuantizer).ToModeledValues(virtualHearingAid.ElectroAcousticModel);
        }

        private IReadOnlyList<double> GenerateSoftThresholds(IVirtualHearingAid virtualHearingAid)
        {
            var repositories = virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer;
            // The generator gets the soft level, the aid's model and its spectrum component, two
            // repositories from the creation data, and the aid's configuration, acoustic options
            // feature and channel configuration.
            return _thresholdKneepointGenerator.GenerateThresholds(false, false, SoftLevel,
                virtualHearingAid.ElectroAcousticModel, virtualHearingAid.ElectroAcousticModel.GetComponent<IModelSpectrumProvider>(),
                repositories.GetRepository<IInputStimulusDataProvider>(), repositories.GetRepository<IAcousticViewConversionDataProvider>(),
                virtualHearingAid.HearingAidConfiguration, virtualHearingAid.GetComponent<IAcousticOptionsFeature>(), virtualHearingAid.ChannelConfiguration);
        }
    }
}
