/*
 * An InstrumentValues subtype for anchored values, adding serializer attributes, a typed AddRange
 * and a typed Clone. Every constructor forwards to the matching base constructor, with an optional
 * capacity, initial entries and converter override.
 */
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using YAXLib;
using YAXLib.Attributes;
using ProtoBuf;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// YAXLib writes only public properties and does not treat the type as a collection.
    /// protobuf-net's IgnoreListHandling likewise makes it serialize as an object rather than as a
    /// list.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.PublicPropertiesOnly)]
    [YAXNotCollection]
    [ProtoContract(IgnoreListHandling = true)]
    public class AnchoredInstrumentValues : InstrumentValues
    {
        public AnchoredInstrumentValues()
        {
        }
        public AnchoredInstrumentValues(IInstrumentValuesConverter instrumentValuesConverterOverride) : base(instrumentValuesConverterOverride)
        {
        }
        public AnchoredInstrumentValues(int capacity) : base(capacity)
        {
        }
        public AnchoredInstrumentValues(int capacity, IInstrumentValuesConverter instrumentValuesConverterOverride) : base(capacity, instrumentValuesConverterOverride)
        {
        }
        public AnchoredInstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection) : base(collection)
        {
        }
        public AnchoredInstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection, IInstrumentValuesConverter instrumentValuesConverterOverride) : base(collection, instrumentValuesConverterOverride)
        {
        }

        public void AddRange(AnchoredInstrumentValues other)
        {
            base.AddRange(other);
        }

        /// <summary>
        /// Returns a new instance built from this one's entries through a constructor, not the same
        /// reference.
        /// </summary>
        public AnchoredInstrumentValues Clone()
        {
            return new AnchoredInstrumentValues(this);
        }
    }
}
