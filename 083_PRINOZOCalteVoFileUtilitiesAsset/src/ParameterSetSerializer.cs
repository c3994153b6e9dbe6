using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// Turns flat context/name/value entries into the compact binary form of an
    /// AnchoredInstrumentValues set.
    /// </summary>
    public static class ParameterSetSerializer
    {
        /// <summary>
        /// Serializes a collection of <see cref="ParameterSetValue"/> instances to a byte sequence.
        /// </summary>
        /// <param name="parameterSetValues">The collection of entries to serialize.</param>
        /// <returns>A serialized byte sequence.</returns>
        public static byte[] Serialize(IEnumerable<ParameterSetValue> parameterSetValues)
        {
            var data = new AnchoredInstrumentValues();
            foreach (var parameterSetValue in parameterSetValues)
            {
                // Each entry is keyed by its context and name together, so the same name may
                // appear under different contexts.
                var identifier = new ParameterIdentifier(parameterSetValue.Context, parameterSetValue.Name);
                data.Add(identifier, parameterSetValue.Value);
            }

            // The bytes are the GpbSerializer encoding of the whole set; an empty input still
            // yields the encoding of an empty set.
            var serializer = new GpbSerializer<AnchoredInstrumentValues>();
            return serializer.SerializeToBytes(data);
        }
    }
}
