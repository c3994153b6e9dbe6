/*
 * Applies a chosen point in the -1..1 square to the hearing aid by blending the stored response
 * points into parameter values. EvaluateResponsePoint measures the distance from the point to each
 * response point. The interpolation strategy turns those distances into values, which are rounded
 * to integers and mapped to EEPROM parameters. These are round-tripped through the virtual hearing
 * aid copy, and the values read back are converted to doubles, mapped to RAM parameters and
 * written and committed through the digital parameter access when one is present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;

namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    internal sealed class TinnitusSoundpointSession : SoundpointSession
    {
        /// <summary>
        /// The same transformer passed to the base constructor, held here for the RAM-to-EEPROM and
        /// EEPROM-to-RAM conversions in EvaluateResponsePoint.
        /// </summary>
        private readonly ISoundpointRamEepromParameterTransformer _parameterTransformer;

        public TinnitusSoundpointSession(Action<bool> disposeAction, int presetIndex,
            IEnumerable<IResponsePoint> responsePoints, ISerializationOrchestrator serializationOrchestrator,
            IDigitalParameterAccess digitalParameterAccess, IVirtualHearingAid virtualHearingAidCopy,
            ISoundpointRamEepromParameterTransformer parameterTransformer,
            IInterpolationStrategy interpolationStrategy, IElectroAcousticModel electroAcousticModel,
            ICategorizedLogger logger) : base(disposeAction, presetIndex, responsePoints, serializationOrchestrator,
            digitalParameterAccess, virtualHearingAidCopy, parameterTransformer, interpolationStrategy,
            electroAcousticModel, logger)
        {
            _parameterTransformer = parameterTransformer;
        }

        public override void EvaluateResponsePoint(double x, double y)
        {
            x.ThrowIfOutOfBounds(nameof(x), -1, 1);
            y.ThrowIfOutOfBounds(nameof(y), -1, 1);

            Logger.LogMessage(LogLevel.Debug, "Start Evaluating response point at x:" + x.ToString("f3", CultureInfo.InvariantCulture) + " y:" + y.ToString("f3", CultureInfo.InvariantCulture));

            var distances = new List<ResponsePointDistance>();

            foreach (var responsePoint in ResponsePoints)
            {
                var location = responsePoint.Location;

                var height = y - location.Y;
                var width = x - location.X;
                // This is the signed Euclidean distance, because height / sin(atan(height/width))
                // reduces to sqrt(width² + height²) with the sign of width. The two axis cases
                // avoid dividing by a zero width. Example: for point (0.5, 0.5) and a response
                // point at (0.2, 0.1), height is 0.4 and width is 0.3, atan(4/3) ≈ 0.927, sin ≈
                // 0.8, and the distance is 0.4 / 0.8 = 0.5.
                var distance = height.ApproximatelyEquals(0)
                                   ? width
                                   : width.ApproximatelyEquals(0)
                                       ? height
                                       : height / Math.Sin(Math.Atan(height / width));
                distances.Add(new ResponsePointDistance(Math.Abs(distance), responsePoint));
            }

            // The interpolation yields doubles, and the EEPROM transformer receives them only
            // after rounding to integers.
            var responseIntegerValues = ToIntegerInstrumentValues(InterpolationStrategy.Interpolate(distances));

            // get eeprom version of values
            var eepromValues = _parameterTransformer.GetEepromParametersFromRamParameters(responseIntegerValues, PresetIndex);

            // write towards HA using constructed property identifier
            var propertyIdentifier = new ParameterIdentifier(eepromValues.Keys.First().Name, PresetIndex);

            // create final output of values, set them in the vha and fetch back the read values from vha to consider mapping differences
            var responseEepromModeledVirtualValue = eepromValues.ToModeledValues(ElectroAcousticModel);
            VirtualHearingAidCopy.SerializationOrchestrator.Deserialize(responseEepromModeledVirtualValue);
            var readResponseEepromIntegerVirtualValues = VirtualHearingAidCopy.SerializationOrchestrator.SerializePreset(PresetIndex).ToDigitalValues();

            // convert the response points into double eeprom values to set on the Hearing aid, as simget does not support integer writes
            var responseEepromDoubleHAValues = ToDoubleInstrumentValue(propertyIdentifier, readResponseEepromIntegerVirtualValues[propertyIdentifier]);
            var ramHaValues = _parameterTransformer.GetRamParametersFromEepromParameters(responseEepromDoubleHAValues);

            // With no digital parameter access, nothing is written to the hearing aid, although
            // the virtual copy has already been updated. CommitWrites runs only after WriteValues
            // has been given the RAM values.
            DigitalParameterAccess?.WriteValues(ramHaValues);
            DigitalParameterAccess?.CommitWrites();
            Logger.LogMessage(LogLevel.Debug, "Done Evaluating response point");
        }

        private static DigitalInstrumentValues ToDoubleInstrumentValue(
            ParameterIdentifier parameterIdentifier, object digitalValue)
        {
            // Treats the read-back value as a list of integers and widens each element to a
            // double.
            var doubleValue = (digitalValue as IList<int>)
                .AsReadOnlyList()
                .SelectToList(data => Convert.ToDouble(data, CultureInfo.InvariantCulture));

            var doubleInput = new DigitalInstrumentValues();
            doubleInput.Add(parameterIdentifier, doubleValue);
            return doubleInput;
        }

        private static DigitalInstrumentValues ToIntegerInstrumentValues(
            DigitalInstrumentValues responseValues)
        {
            // An empty interpolation result stops evaluation here, before any EEPROM mapping or
            // write takes place.
            if (!responseValues.Any())
            {
                throw new InvalidOperationException("No double digital values to convert");
            }

            var intValues = new DigitalInstrumentValues();

            foreach (var v in responseValues)
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes
                // 2 and 3.5 becomes 4. Values outside the Int32 range throw OverflowException.
                var value = (v.Value as IList<double>)
                    .AsReadOnlyList()
                    .SelectToList(data => Convert.ToInt32(data, CultureInfo.InvariantCulture));

                intValues.Add(v.Key, value);
            }
            return intValues;
        }
    }
}
