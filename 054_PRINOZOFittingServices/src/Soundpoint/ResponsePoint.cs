/*
 * Immutable pairing of a 2D location with a set of digital instrument values, both fixed at
 * construction and exposed read-only through IResponsePoint.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using Newtonsoft.Json;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    public class ResponsePoint : IResponsePoint
    {
        #region Constructors

        public ResponsePoint(Point2D location, DigitalInstrumentValues instrumentValues)
        {
            Location = location;
            InstrumentValues = instrumentValues;
        }

        #endregion

        #region IResponsePoint Members
        /// <summary>
        /// These values are serialized with InstrumentValuesJsonConverter rather than Json.NET's
        /// default handling.
        /// </summary>
        [JsonConverter(typeof (InstrumentValuesJsonConverter<DigitalInstrumentValues>))]
        public DigitalInstrumentValues InstrumentValues { get; }
        public Point2D Location { get; }

        #endregion
    }
}
