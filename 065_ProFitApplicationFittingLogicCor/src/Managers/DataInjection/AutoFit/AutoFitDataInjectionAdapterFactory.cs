/*
 * Reads a CSV of per-frequency correction values into a pair of monaural auto-fit data records,
 * and creates per-side adapters that inject such data into a virtual hearing aid. ParseDataFile
 * skips the header row, requires exactly seven comma-separated fields on every later row, and
 * collects the columns into lists that share one SpectrumDefinition built from the frequency
 * column. TryCreate succeeds only when the hearing aid exposes both the V3 acoustic model
 * optimization sub-feature and its service, which the new adapter receives.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.IO;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection.AutoFit
{
    public class AutoFitDataInjectionAdapterFactory : IDataInjectionFactory<MonauralAutoFitIntermediaryData>
    {
        /// <summary>
        /// Glob pattern that selects which monitored files this factory is offered for parsing.
        /// </summary>
        public string FilePattern => "*.csv";

        /// <summary>
        /// Raw string giving the expected column order; it is also embedded in the FormatException
        /// message for malformed rows.
        /// </summary>
        public string DataShape => """
            Frequency, RECD_HA_Right, RECD_HA_Left, VentInCorrection_Right, VentInCorrection_Left, VentOutCorrection_Right, VentOutCorrection_Left
            """;

        public IReadOnlyPair<MonauralAutoFitIntermediaryData> ParseDataFile(MonitoredFile file)
        {
            // Stream and reader are both disposed when the method returns or throws.
            using var fileStream = File.OpenRead(file.FullPath);
            using var streamReader = new StreamReader(fileStream);

            // read header - not currently used
            streamReader.ReadLine();

            var freqs = new List<int>();
            var recdRight = new List<double>();
            var recdLeft = new List<double>();
            var ventInCorrectionRight = new List<double>();
            var ventInCorrectionLeft = new List<double>();
            var ventOutCorrectionRight = new List<double>();
            var ventOutCorrectionLeft = new List<double>();

            // A blank line splits into a single field, so it fails the seven-field check and
            // aborts the whole parse.
            while (!streamReader.EndOfStream)
            {
                var line = streamReader.ReadLine();
                var individualChannelValues = line.Split(',');
                if (individualChannelValues.Length != 7)
                {
                    throw new FormatException($"Data file {file.FileName} is not in the expected format. Each line must have 7 comma-separated values: {DataShape}");
                }

                // These overloads parse with the current culture; a row with any unparsable value
                // passes the count check but is dropped without error, so the spectra can have
                // fewer points than the file has rows (for example a frequency written as 250.0
                // fails the int parse).
                if (int.TryParse(individualChannelValues[0], out var frequency) &&
                    double.TryParse(individualChannelValues[1], out var recdRightDouble) &&
                    double.TryParse(individualChannelValues[2], out var recdLeftDouble) &&
                    double.TryParse(individualChannelValues[3], out var ventInCorrectionRightDouble) &&
                    double.TryParse(individualChannelValues[4], out var ventInCorrectionLeftDouble) &&
                    double.TryParse(individualChannelValues[5], out var ventOutCorrectionRightDouble) &&
                    double.TryParse(individualChannelValues[6], out var ventOutCorrectionLeftDouble))
                {
                    freqs.Add(frequency);
                    recdRight.Add(recdLeftDouble);
                    recdLeft.Add(recdRightDouble);
                    ventInCorrectionRight.Add(ventInCorrectionLeftDouble);
                    ventInCorrectionLeft.Add(ventInCorrectionRightDouble);
                    ventOutCorrectionRight.Add(ventOutCorrectionLeftDouble);
                    ventOutCorrectionLeft.Add(ventOutCorrectionRightDouble);
                }
            }

            // All six spectra share this definition, so every value list must match freqs in
            // length, which the all-or-nothing add above keeps true.
            var spectrumDefinition = new SpectrumDefinition(freqs);

            return new Pair<MonauralAutoFitIntermediaryData>(
                new MonauralAutoFitIntermediaryData
                {
                    RealEarCouplerDifferenceHearingAid = new Spectrum(recdRight, spectrumDefinition),
                    VentInCorrection = new Spectrum(ventInCorrectionRight, spectrumDefinition),
                    VentOutCorrection = new Spectrum(ventOutCorrectionRight, spectrumDefinition),
                },
                new MonauralAutoFitIntermediaryData
                {
                    RealEarCouplerDifferenceHearingAid = new Spectrum(recdLeft, spectrumDefinition),
                    VentInCorrection = new Spectrum(ventInCorrectionLeft, spectrumDefinition),
                    VentOutCorrection = new Spectrum(ventOutCorrectionLeft, spectrumDefinition),
                });
        }

        /// <summary>
        /// The out value is null on every false return, so callers should use it only when true
        /// comes back.
        /// </summary>
        public bool TryCreate(Side side, IVirtualHearingAid vha, out IMonauralDataInjectionAdapter<MonauralAutoFitIntermediaryData> adapter)
        {
            adapter = null;
            if (vha == null)
            {
                return false;
            }
            // The as-cast yields null for any other sub-feature type, which is treated the same as
            // the feature being absent.
            var amo3SubFeature = vha.GetComponent<IMeasuredRealEarDataFeature>()?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV3SubFeature;
            var amoV3Service = vha.GetComponent<IAcousticModelOptimizationV3Service>();

            if (amo3SubFeature == null || amoV3Service == null)
            {
                return false; // dll version not availale to record a recd
            }

            adapter = new MonauralAutoFitMeasuredDataInjectionAdapter(side, amoV3Service, amo3SubFeature);
            return true;
        }
    }
}
