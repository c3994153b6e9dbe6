using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;
using System.Linq;

namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    /// <summary>
    /// Provides a soundpoint session interface for <see cref="MecoSoundpointService"/>
    /// </summary>
    internal sealed class MecoSoundpointSession : SoundpointSession
    {
        private readonly IResponsePointEvaluatorParameterProvider _pointEvaluatorParameterProvider;

        /// <summary>
        /// Constructor for <see cref="MecoSoundpointSession"/>, intended to be created by <see cref="MecoSoundpointService"/>.
        /// </summary>
        public MecoSoundpointSession(Action<bool> disposeAction,
            int presetIndex,
            IEnumerable<IResponsePoint> responsePoints,
            ISerializationOrchestrator serializationOrchestrator,
            IDigitalParameterAccess digitalParameterAccess,
            IVirtualHearingAid virtualHearingAidCopy,
            ISoundpointRamEepromParameterTransformer parameterTransformer,
            IResponsePointEvaluatorParameterProvider pointEvaluatorParameterProvider,
            IInterpolationStrategy interpolationStrategy,
            IElectroAcousticModel electroAcousticModel,
            ICategorizedLogger logger)
            :base(disposeAction,
                 presetIndex, responsePoints,
                 serializationOrchestrator,
                 digitalParameterAccess,
                 virtualHearingAidCopy,
                 parameterTransformer,
                 interpolationStrategy,
                 electroAcousticModel,
                 logger)
        {
            _pointEvaluatorParameterProvider = pointEvaluatorParameterProvider;
        }

        /// <inheritdoc />
        public override void EvaluateResponsePoint(double x, double y)
        {
            // Coordinates are limited to the square from -1 to 1 on both axes; outside values
            // throw before any logging or writes.
            x.ThrowIfOutOfBounds(nameof(x), -1.0, 1.0);
            y.ThrowIfOutOfBounds(nameof(y), -1.0, 1.0);

            Logger.LogMessage(LogLevel.Debug,
                $"Start Evaluating response point at x:{x.ToString("f3", NumberFormatInfo.InvariantInfo)}" +
                $" y:{y.ToString("f3", NumberFormatInfo.InvariantInfo)}");

            var contributingPoints = new List<ResponsePointDistance>();

            //Populate contributing points.
            foreach (var point in ResponsePoints)
            {
                var location = point.Location;
                var yDistance = y - location.Y;

                var xDistance = x - location.X;
                double yContribution;

                //Point was directly up or down from target point.
                if (yDistance.ApproximatelyEquals(0.0))
                    yContribution = xDistance;
                //Point was directly left or right from target point.
                else if (xDistance.ApproximatelyEquals(0.0))
                    yContribution = yDistance;
                //Calculate distance perpendicular from line
                else
                    yContribution = yDistance / Math.Sin(Math.Atan(yDistance / xDistance));

                // Sign is dropped here because the formula gives a negative distance when
                // yDistance and xDistance differ in sign.
                contributingPoints.Add(new ResponsePointDistance(Math.Abs(yContribution), point));
            }

            // Get the interpolated EEPROM parameters values for the hearing aid, convert them to modeled Values so they
            // are compatible with serialization. Then deserialize to the hearing aid.
            var interpolatedParamValues = InterpolationStrategy.Interpolate(contributingPoints);

            var modeledInstrumentValues = ParameterTransformer
                .GetEepromParametersFromRamParameters(interpolatedParamValues, PresetIndex)
                .ToModeledValues(ElectroAcousticModel);

            // Deserializing into the clone lets the feature chain derive dependent values without
            // touching the real orchestrator.
            VirtualHearingAidCopy.SerializationOrchestrator.Deserialize(modeledInstrumentValues);

            // Now that the full feature chain has evaluated the new eeprom values, we can translate the new values back
            // to RAM parameter values and push them to the device.
            var eepromParamValues = VirtualHearingAidCopy.SerializationOrchestrator.SerializePreset(PresetIndex);

            var ramParamValues = ParameterTransformer.GetRamParametersFromEepromParameters(eepromParamValues);

            // Evaluator parameters come from the provider, not from the RAM name map, so they are
            // added after the transform.
            var pointEvaluatorParameterValues = _pointEvaluatorParameterProvider.GetParameterValues(
                eepromParamValues, PresetIndex);

            ramParamValues.AddRange(pointEvaluatorParameterValues);

            // Without digital access the clone is still updated, so pinning works, but nothing
            // reaches the device.
            DigitalParameterAccess?
                .WriteValues(ramParamValues, MirroredParameterOption.MirroredToDevice, true);
            DigitalParameterAccess?.CommitWrites(true);

            Logger.LogMessage(LogLevel.Debug, "Done Evaluating response point");
        }
    }
}
