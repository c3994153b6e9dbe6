namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FormattableString = System.FormattableString;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    /// <summary>	Applies Wfa low frequency roll off. </summary>
    public class WfaLowFrequencyRollOffApplier : IWfaLowFrequencyRollOffApplier
    {
        /// <summary>	The patient information feature. </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>	The audiogram spectrum converter. </summary>
        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;

        /// <summary>	The categorized logger. </summary>
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        ///     Constructor that injects the dependencies of the <see cref="WfaLowFrequencyRollOffApplier" />. All
        ///     parameters must be provided.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when one or more required arguments are null.
        /// </exception>
        /// <param name="audiogramSpectrumConverter">	The audiogram spectrum converter. </param>
        /// <param name="logger">					   	The logger. </param>
        public WfaLowFrequencyRollOffApplier(
            IAudiogramSpectrumConverter audiogramSpectrumConverter,
            Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        /// <summary>	Creates Wfa roll off applied target. </summary>
        /// <remarks>
        ///     Creates a new target with the Wfa low frequency roll off applied.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when one or more required arguments are null.
        /// </exception>
        /// <param name="input">	The input. </param>
        /// <param name="side">   	The side. </param>
        /// <returns>	A new target with the roll off applied. </returns>
        public IReadOnlyDictionary<int, FittingSpectrum> CreateWfaRollOffAppliedTarget(
            IReadOnlyDictionary<int, FittingSpectrum> input,
            Side side)
        {
            input.ThrowIfNull(nameof(input));
            // An empty input is returned as is, before any patient thresholds are read, so no
            // exception is thrown for missing thresholds in that case.
            if (!input.Any())
            {
                return input;
            }

            // The thresholds are required. A null result stops the whole operation instead of
            // producing a partly corrected target.
            var audiogramSpectrum = _patientInformationFeature.GetConductionThresholdsPreferringAverage(
                side,
                FittingFormulaName.Wfa)
                ?? throw new InvalidOperationException("Air conduction thresholds undefined.");

            // The audiogram is interpolated onto the standard audiogram definition so the later
            // lookups at 250 and 500 Hz use a consistent grid.
            var rollOffAudiogram = _audiogramSpectrumConverter.ToSpectrum(audiogramSpectrum)
                .AdaptWithInterpolation(AudiogramSpectrum.SpectrumDefinition);

            _categorizedLogger.Debug(FormattableString.Invariant($"Wfa roll off audiogram {rollOffAudiogram.ToString("f3")}"));

            var correctedInputs = new Dictionary<int, FittingSpectrum>();
            foreach (var presetInput in input)
            {
                var dahlList = presetInput.Value.GetOutputSpectrum(presetInput.Value.Bandwidth);

                // Every frequency of the Dahl output spectrum is copied, so the corrected spectrum
                // keeps exactly the same set of frequency keys.
                var rollOffQuestions = dahlList.Frequencies.ToDictionary(frequency => frequency, frequency => dahlList[frequency]);
                ApplyWfaLowFrequencyRollOffCorrections(rollOffQuestions, rollOffAudiogram);

                var roll = new Spectrum(
                    rollOffQuestions.Values,
                    new SpectrumDefinition(rollOffQuestions.Keys));

                // Each preset key in the input maps to one corrected entry. Duplicate keys cannot
                // occur because the input is itself a dictionary.
                correctedInputs.Add(presetInput.Key, new FittingSpectrum(presetInput.Value, roll));
            }

            return correctedInputs;
        }

        private static void ApplyWfaLowFrequencyRollOffCorrections(Dictionary<int, double> rollOffCurveReig, Spectrum audiogram)
        {
            // The working spectrum is widened with 5000 and 6000 Hz, interpolated, so that the
            // slope check below always has those two points.
            var rollOffCurve = new Spectrum(rollOffCurveReig.Values, new SpectrumDefinition(rollOffCurveReig.Keys));

            var lowFrequencyRollOffAdaptSpectrumDefinition = new SpectrumDefinition(rollOffCurveReig.Keys.Union(new[] { 5000, 6000 }));

            var localTempSpectrum = rollOffCurve.AdaptWithInterpolation(lowFrequencyRollOffAdaptSpectrumDefinition);

            var dictionary = localTempSpectrum.Frequencies.ToDictionary(frequency => frequency, frequency => localTempSpectrum[frequency]);

            // This enforces a minimum rise of 3.392 dB from 5000 to 6000 Hz. For example, with 80
            // dB at 5000 Hz and 81 dB at 6000 Hz, the 6000 Hz value becomes 83.392.
            if (dictionary[6000] - dictionary[5000] < 3.392)
            {
                dictionary[6000] = dictionary[5000] + 3.392D;
            }

            // Either threshold below 50 is enough to trigger flattening. A frequency missing from
            // the audiogram simply does not count.
            if ((audiogram.ContainsKey(250) && audiogram[250] < 50) ||
                (audiogram.ContainsKey(500) && audiogram[500] < 50))
            {
                // TakeWhile assumes the keys are in ascending order. Every point up to 1000 Hz is
                // set to the 1000 Hz value, which means 1000 Hz must be present in the spectrum.
                foreach (var key in dictionary.Keys.ToArray().TakeWhile(key => key <= 1000))
                {
                    dictionary[key] = dictionary[1000];
                }
            }

            // Only the original frequencies are written back, so the extra 5000 and 6000 Hz points
            // are dropped unless they were already present.
            foreach (var frequency in rollOffCurveReig.Keys.ToArray())
            {
                rollOffCurveReig[frequency] = dictionary[frequency];
            }
        }
    }
}
