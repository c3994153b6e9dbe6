using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    /// This class converts a collection of values of a singular type between an acoustic and digital presentation.
    /// This translator uses fixed instances of an AcousticParameterTranslator, with the presumption that the provided collection has a length
    /// exactly matching the collection of translators provided.
    /// This mechanism is used of wavelength data and tuning current parameters.
    /// </summary>
    public class FixedAcousticParameterCollectionTranslator<T> : AcousticParameterCollectionTranslator<T> {
        private readonly AcousticParameterTranslator<T>[] _collection;

        /// <summary>
        /// The parameter identifier given to the base is a placeholder for this type.
        /// </summary>
        public FixedAcousticParameterCollectionTranslator(IEnumerable<AcousticParameterTranslator<T>> translators) : base(new ParameterIdentifier("NotUsed")) {
            _collection = translators.ToArray();
        }

        internal override IEnumerable<AcousticValuePair<T>> CreatePairFromDigitalValue(IEnumerable<T> digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Digital) {
            // The flag that asks for conversion is true only when the anchor is the opposite side
            // of the input.
            return AcousticParameterCollectionTranslator.BuildPairCollection(digitalValue, anchoredProperty, anchoredProperty == AnchoredAcousticProperty.Acoustic, _collection);
        }

        internal override IEnumerable<AcousticValuePair<T>> CreatePairFromAcousticValue(IEnumerable<T> acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic) {
            return AcousticParameterCollectionTranslator.BuildPairCollection(acousticValue, anchoredProperty, anchoredProperty == AnchoredAcousticProperty.Digital, _collection);
        }

        public override IEnumerable<T> ConvertDigitalToAcoustic(IEnumerable<T> digitalValue) {
            // Count() enumerates the input once here, and Zip enumerates it again when the result
            // is read.
            if (digitalValue.Count() != _collection.Length) {
                throw new InvalidOperationException("Unable to convert digital value to acoustic, length mismatch between input and translator.");
            }

            // Lazily evaluated, so the translators run only when the result is enumerated.
            return digitalValue.Zip(_collection, (v, t) => t.ConvertDigitalToAcoustic(v));
        }

        public override IEnumerable<T> ConvertAcousticToDigital(IEnumerable<T> acousticValue) {
            if (acousticValue.Count() != _collection.Length) {
                throw new InvalidOperationException("Unable to convert digital value to acoustic, length mismatch between input and translator.");
            }

            return acousticValue.Zip(_collection, (v, t) => t.ConvertAcousticToDigital(v));
        }
    }
}
