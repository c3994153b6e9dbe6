/*
 * Builds per-location response points from three gain-at-kneepoint curves (GTK1, GTK2, GTK3) for
 * one preset, taken either from the serialized preset or from values the caller supplies. Each
 * configured response point's offset curves are added to these curves element by element. The
 * constructor hands the base service the four-segment parameter transformer and the evaluator
 * parameter provider from this same folder. Both public overloads end in
 * GetResponsePointsFromResponse, so the result holds one point per entry in ResponsePointOffsets,
 * in the same order.
 */
namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;

    public class FourSegmentMecoSoundpointService : MecoSoundpointService
    {
        public FourSegmentMecoSoundpointService(ISoundpointFirmwareFeatureParameterProvider firmwareFeatureParameterProvider,
            Func<IReadOnlyList<ResponsePoint>> responsePointOffsetsFunc,
            IInterpolationStrategy interpolationStrategy,
            PRINOZO.Common.Logging.Logger logger = null)
            : base(firmwareFeatureParameterProvider, new FourSegmentRamEepromParameterTransformer(), new FourSegmentResponsePointEvaluatorParameterProvider(), responsePointOffsetsFunc, interpolationStrategy, logger)
        {
        }

        public override IEnumerable<IResponsePoint> GetResponsePoints(int presetIndex)
        {
            // The preset is serialized on every call, and the casts below require each curve to be
            // stored as a list of doubles.
            var serializedPreset = (InstrumentValues)this.SerializationOrchestrator.SerializePreset(presetIndex);

            var softResponse = (IList<double>)serializedPreset[new ParameterIdentifier("GTK1", presetIndex)];
            var averageResponse = (IList<double>)serializedPreset[new ParameterIdentifier("GTK2", presetIndex)];
            var loudResponse = (IList<double>)serializedPreset[new ParameterIdentifier("GTK3", presetIndex)];

            return this.GetResponsePointsFromResponse(softResponse, averageResponse, loudResponse);
        }

        public override IEnumerable<IResponsePoint> GetResponsePoints(DigitalInstrumentValues presetGainValues, int presetIndex)
        {
            // A null argument throws before any curve is looked up.
            presetGainValues.ThrowIfNull(nameof(presetGainValues));

            var softResponse = GetMultiElementParameterValue<double>("GTK1", presetIndex, presetGainValues);
            var averageResponse = GetMultiElementParameterValue<double>("GTK2", presetIndex, presetGainValues);
            var loudResponse = GetMultiElementParameterValue<double>("GTK3", presetIndex, presetGainValues);

            return this.GetResponsePointsFromResponse(softResponse, averageResponse, loudResponse);
        }

        private List<IResponsePoint> GetResponsePointsFromResponse(IList<double> softResponse, IList<double> averageResponse, IList<double> loudResponse)
        {
            // Capacity equals the offset count because exactly one point is added per offset.
            var result = new List<IResponsePoint>(this.ResponsePointOffsets.Count);
            foreach (var responsePointOffset in this.ResponsePointOffsets)
            {
                // Each element is the base gain plus the offset's gain at the same index; for
                // example, soft gains [10, 12] with offsets [-2, 1] give [8, 13]. Offsets are
                // keyed by the long names, while the inputs use GTK names. The offset list must be
                // at least as long as the response, and it must be stored as a List<double> for
                // the cast to succeed.
                var segmentOneGain = softResponse.Select((t, index) => t + ((List<double>)responsePointOffset.InstrumentValues["GainAtTK1inSpeechMusicMECO"])[index]).ToList();
                var segmentTwoGain = averageResponse.Select((t, index) => t + ((List<double>)responsePointOffset.InstrumentValues["GainAtTK2inSpeechMusicMECO"])[index]).ToList();
                var segmentThreeGain = loudResponse.Select((t, index) => t + ((List<double>)responsePointOffset.InstrumentValues["GainAtTK3inSpeechMusicMECO"])[index]).ToList();

                // The point keeps the offset's location and stores the sums under the long names,
                // which RamToEeprom maps back to GTK1 to GTK3.
                result.Add(new ResponsePoint(responsePointOffset.Location,
                                              new DigitalInstrumentValues
                                                 {
                                                    { "GainAtTK1inSpeechMusicMECO", segmentOneGain },
                                                    { "GainAtTK2inSpeechMusicMECO", segmentTwoGain },
                                                    { "GainAtTK3inSpeechMusicMECO", segmentThreeGain }
                                                 }));
            }

            return result;
        }
    }
}
