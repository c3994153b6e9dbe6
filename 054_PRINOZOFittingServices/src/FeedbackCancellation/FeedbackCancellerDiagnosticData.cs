/*
 * Gathers feedback-cancellation diagnostic values delivered as a dictionary keyed by diagnostic
 * type, converts the raw arrays into lists, and derives gain-limited copies of six curves plus a
 * directionality mode. Fill sends each entry through setters built in the constructor, then caps
 * the curves against a full-on gain spectrum, then compares the lengths of the directional and
 * omni on-curves. The Limited properties and SubBandDirectionalityMode only get values after Fill
 * has run. ToString writes the whole object out as XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

namespace PRINOZO.Fitting.Services.FeedbackCancellation {
    /// <summary>
    /// XmlSerializer works with this class because it has a public parameterless constructor and
    /// public read-write properties; the private mapping field is not serialized.
    /// </summary>
    [Serializable]
    public class FeedbackCancellerDiagnosticData {
        /// <summary>
        /// Holds one converting setter per handled diagnostic type; Fill ignores any type that has
        /// no entry here.
        /// </summary>
        private readonly Dictionary<FeedbackCancellationDiagnosticType, Action<object>> _mapping;

        public int Version { get; set; }
        public object BulkDelay { get; set; }
        public DirectionalityMode SubBandDirectionalityMode { get; set; }
        public List<List<double>> SubBandFilterCoefficients { get; set; }
        public List<double> FbcOffOmni120PointCurve { get; set; }
        public List<double> OmniOff { get; set; }
        public List<double> OmniOn { get; set; }
        public List<double> DirectionalOff { get; set; }
        public List<double> DirectionalOn { get; set; }
        public List<double> HighFrequencyDirectionalOff { get; set; }
        public List<double> HighFrequencyDirectionalOn { get; set; }
        public List<double> LimitedOmniOff { get; set; }
        public List<double> LimitedOmniOn { get; set; }
        public List<double> LimitedDirectionalOff { get; set; }
        public List<double> LimitedDirectionalOn { get; set; }
        public List<double> LimitedHighFrequencyDirectionalOff { get; set; }
        public List<double> LimitedHighFrequencyDirectionalOn { get; set; }
        public List<List<double>> DigitalGainPerMemory { get; set; }
        public double NoiseGeneratorLevel { get; set; }
        public List<List<float>> ImpulseResponseVectors { get; set; }
        public List<bool> ValidityFlags { get; set; }

        public FeedbackCancellerDiagnosticData() {
            // XmlSerializer calls this constructor before it reads the XML, so a Version value
            // present in the XML replaces this default.
            Version = 2;
            // A value with the wrong runtime type makes the casts throw InvalidCastException. A
            // null NoiseGeneratorLevel makes the unboxing throw. A null ValidityFlags array makes
            // the List constructor throw. The single-curve setters instead store null.
            _mapping = new Dictionary<FeedbackCancellationDiagnosticType, Action<object>> {
                {  FeedbackCancellationDiagnosticType.BulkDelay, o => BulkDelay = o },
                { FeedbackCancellationDiagnosticType.FbcOffDirectionalCurve, o => DirectionalOff = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.FbcOnDirectionalCurve, o => DirectionalOn = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.FbcOffOmni120PointCurve, o => FbcOffOmni120PointCurve = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.FbcOffOmniCurve, o => OmniOff = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.FbcOnOmniCurve, o => OmniOn = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.FbcOffHfDirectionalCurve, o => HighFrequencyDirectionalOff = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.FbcOnHfDirectionalCurve, o => HighFrequencyDirectionalOn = ConvertToSingleDimensionList(o) },
                { FeedbackCancellationDiagnosticType.SubBandFilterCoefficients, o => SubBandFilterCoefficients = ConvertSubBandFilterCoefficients(o) },
                { FeedbackCancellationDiagnosticType.NoiseGeneratorLevel, o => NoiseGeneratorLevel = (double)o },
                { FeedbackCancellationDiagnosticType.ValidityFlags, o => ValidityFlags = new List<bool>((bool[])o) },
                { FeedbackCancellationDiagnosticType.DigitalGainPerMemory, o => DigitalGainPerMemory = ConvertDigitalGainPerMemory(o) },
                { FeedbackCancellationDiagnosticType.ImpulseResponseVectors, o => ImpulseResponseVectors = ConvertImpulseResponseVectors(o) },
            };
        }

        public void Fill(Dictionary<FeedbackCancellationDiagnosticType, object> data,
            Spectrum fullOnGainSpectrum,
            SpectrumDefinition mecoSpectrumDefinition) {
            // Each key sets a different property, so the order in which entries are visited does
            // not change the result.
            foreach (var pair in data) {
                Action<object> assign;
                if (_mapping.TryGetValue(pair.Key, out assign)) {
                    assign(pair.Value);
                }
            }
            
            // Limiting runs after assignment so that it sees the new curves. A curve missing from
            // data keeps whatever value an earlier Fill gave it.
            FillLimitedSpectrums(fullOnGainSpectrum, mecoSpectrumDefinition);
            SubBandDirectionalityMode = GetDirectionalityMode(DirectionalOn, OmniOn);
        }

        private static DirectionalityMode GetDirectionalityMode(List<double> directionalOn,
            List<double> omniOn) {
                        
            // For example, an 8-point DirectionalOn curve and a 6-point OmniOn curve give
            // Directional. Equal lengths, or a null list, give Omni.
            return directionalOn != null && omniOn != null && directionalOn.Count > omniOn.Count ? DirectionalityMode.Directional : DirectionalityMode.Omni;
        }

        private static List<List<double>> ConvertSubBandFilterCoefficients(object value) {
            // A null value passes the cast and yields null. Each inner array becomes its own list,
            // in the same order.
            double[][] doubles = (double[][])value;
            return doubles?.Select(x => new List<double>(x)).ToList();
        }

        private static List<List<double>> ConvertDigitalGainPerMemory(object value) {
            Dictionary<int, double[]> doubles = (Dictionary<int, double[]>)value;
            // The outer list follows the dictionary's enumeration order, and the int keys are
            // discarded.
            return doubles?.Select(x => new List<double>(x.Value)).ToList();
        }

        private static List<List<float>> ConvertImpulseResponseVectors(object value) {
            float[][] floats = (float[][])value;
            return floats?.Select(x => new List<float>(x)).ToList();
        }

        private static List<double> ConvertToSingleDimensionList(object value) {
            // Any value other than a double[], including null or a float[], yields null instead of
            // throwing.
            return value is double[] ? new List<double>((double[])value) : null;
        }

        private void FillLimitedSpectrums(Spectrum fullOnGainSpectrum,
            SpectrumDefinition mecoSpectrumDefinition) {
            // Copies are passed because ApplyFullOnGainLimit overwrites its list in place; this
            // keeps the unlimited curves unchanged.
            LimitedDirectionalOff = ApplyFullOnGainLimit(fullOnGainSpectrum, mecoSpectrumDefinition, 
                DirectionalOff != null ? new List<double>(DirectionalOff) : null);
            LimitedDirectionalOn = ApplyFullOnGainLimit(fullOnGainSpectrum, mecoSpectrumDefinition,
                DirectionalOn != null ? new List<double>(DirectionalOn) : null);
            LimitedOmniOff = ApplyFullOnGainLimit(fullOnGainSpectrum, mecoSpectrumDefinition, 
                OmniOff != null ? new List<double>(OmniOff) : null);
            LimitedOmniOn = ApplyFullOnGainLimit(fullOnGainSpectrum, mecoSpectrumDefinition, 
                OmniOn != null ? new List<double>(OmniOn) : null);
            LimitedHighFrequencyDirectionalOff = ApplyFullOnGainLimit(fullOnGainSpectrum, mecoSpectrumDefinition,
                HighFrequencyDirectionalOff != null ? new List<double>(HighFrequencyDirectionalOff) : null);
            LimitedHighFrequencyDirectionalOn = ApplyFullOnGainLimit(fullOnGainSpectrum, mecoSpectrumDefinition,
                HighFrequencyDirectionalOn != null ? new List<double>(HighFrequencyDirectionalOn) : null);
        }

        private static List<double> ApplyFullOnGainLimit(Spectrum fullOnGainSpectrum,
            SpectrumDefinition mecoSpectrumDefinition, List<double> feedbackCancellerSpectrum) {
            // Returns null unless the gain spectrum and the curve are both present and the curve
            // has one point per frequency in the definition. A null definition throws here.
            if (fullOnGainSpectrum != null && feedbackCancellerSpectrum != null &&
                feedbackCancellerSpectrum.Count == mecoSpectrumDefinition.Count) {
                for (int i = 0; i < mecoSpectrumDefinition.Count; i++) {
                    // The definition maps a curve index to a frequency. For example, a curve [30,
                    // 25] with frequencies [500, 1000] and full-on gain {500: 28} becomes [28,
                    // 25]. Frequency 1000 is not in the spectrum, so its value of 25 stays
                    // uncapped.
                    int frequency = mecoSpectrumDefinition[i];
                    if (fullOnGainSpectrum.ContainsKey(frequency)) {
                        feedbackCancellerSpectrum[i] = Math.Min(feedbackCancellerSpectrum[i], 
                            fullOnGainSpectrum[frequency]);
                    }
                }
                return feedbackCancellerSpectrum;
            }
            
            return null;
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            XmlSerializer serializer = new XmlSerializer(typeof (FeedbackCancellerDiagnosticData));
            // The invariant culture keeps number formatting the same on every machine. The
            // StringWriter writes into the builder, which is read after the writer is disposed.
            using (TextWriter writer = new StringWriter(builder, CultureInfo.InvariantCulture)) {
                serializer.Serialize(writer, this);
            }
            return builder.ToString();
        }
    }
}
