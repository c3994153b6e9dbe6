/*
 * Produces per-location tinnitus response points for a preset from one integer subband-shaping
 * curve. One overload reads the curve from the serialized preset; the other reads it from
 * caller-supplied values. Both pass it to GetResponsePointsFromTinnitusResponse, which adds each
 * configured offset curve to it. The parameter transformer is injected here rather than built by
 * the constructor, and the offsets arrive as a plain sequence.
 */
namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using Common.Logging;

    public class FourSegmentTinnitusSoundpointService : TinnitusSoundpointService
    {
        public FourSegmentTinnitusSoundpointService(ISoundpointRamEepromParameterTransformer parameterTransformer,
            IInterpolationStrategy interpolationStrategy,
            IEnumerable<ResponsePoint> responsePointOffsets,
            Logger logger = null)
            : base(parameterTransformer, responsePointOffsets, interpolationStrategy, logger)
        {
        }

        public override IEnumerable<IResponsePoint> GetResponsePoints(int presetIndex)
        {
            var serializedPreset = (InstrumentValues)this.SerializationOrchestrator.SerializePreset(presetIndex);

            // The cast requires the stored curve to be a read-only list of ints.
            var tinnitusResponse = (IReadOnlyList<int>)serializedPreset[new ParameterIdentifier("TinnitusTherapySubbandShaping", presetIndex)];

            return this.GetResponsePointsFromTinnitusResponse(tinnitusResponse);
        }

        public override IEnumerable<IResponsePoint> GetResponsePoints(DigitalInstrumentValues presetGainValues, int presetIndex)
        {
            presetGainValues.ThrowIfNull(nameof(presetGainValues));

            // The identifier includes the preset index, so a curve stored for a different preset
            // does not satisfy the check below.
            var tinnitusTarget = new ParameterIdentifier("TinnitusTherapySubbandShaping", presetIndex);

            // Checking first means a missing curve is reported with the identifier it was looked
            // up by.
            if (!presetGainValues.Contains(tinnitusTarget))
            {
                throw new System.InvalidOperationException($@"The input Instrument values do not contain a required parameter: {tinnitusTarget.ToString()}");
            }

            var tinnitusResponse = (IReadOnlyList<int>)presetGainValues[tinnitusTarget];

            return this.GetResponsePointsFromTinnitusResponse(tinnitusResponse);
        }

        private List<IResponsePoint> GetResponsePointsFromTinnitusResponse(IReadOnlyList<int> tinnitusResponse)
        {
            var result = new List<IResponsePoint>();
            foreach (var responsePointOffset in this.ResponsePointOffsets)
            {
                // Pairs the integer shaping values with the double offsets and sums each pair into
                // a double array; for example, [3, 5] with offsets [0.5, -1] gives [3.5, 4]. The
                // offset must be stored as a List<double> under the target name.
                var tinnitusGain = tinnitusResponse.ZipToArray((List<double>)responsePointOffset.InstrumentValues["TinnitusTargetSubbandShaping"], (t, r) => t + r);

                result.Add(new ResponsePoint(responsePointOffset.Location,
                                              new DigitalInstrumentValues
                                                 {
                                                    { "TinnitusTargetSubbandShaping", tinnitusGain },
                                                 }));
            }

            return result;
        }
    }
}
