/*
 * Translates sequences element by element, handing each position to a per-index translator that
 * calls back into the abstract ConvertElement methods with its own index. Every entry point first
 * calls PopulateTranslators, which grows the instance's _translators list to the input length and
 * never shrinks it. Translators created for an earlier, longer input are therefore reused by later
 * calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    /// This class converts a collection of values of a singular type between an acoustic and digital presentation.
    /// This translator uses dynamically grown instances of an AcousticParameterTranslator, one per supplied index element.
    /// This mechanism is used by Laser Power data, where the power values are not known in advance.
    /// </summary>
    public abstract class IndexedAcousticParameterTranslator<T> : AcousticParameterCollectionTranslator<T> {
        /// <summary>
        /// Entry ix is always the translator bound to index ix, because entries are only appended
        /// in ascending order.
        /// </summary>
        private readonly List<IndexBoundAcousticParameterTranslator> _translators = new List<IndexBoundAcousticParameterTranslator>();

        public IndexedAcousticParameterTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier) { }

        internal override IEnumerable<AcousticValuePair<T>> CreatePairFromDigitalValue(IEnumerable<T> digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Digital) {
            PopulateTranslators(digitalValue);
            // When anchored on Digital the pair keeps the value as given; otherwise it stores the
            // converted acoustic value. For two inputs, two translators exist before the Select
            // runs, so _translators[1] resolves.
            return digitalValue.Select((dv, ix) => new AcousticValuePair<T>(anchoredProperty, _translators[ix], anchoredProperty == AnchoredAcousticProperty.Digital ? dv : _translators[ix].ConvertDigitalToAcoustic(dv))).ToArray();
        }

        internal override IEnumerable<AcousticValuePair<T>> CreatePairFromAcousticValue(IEnumerable<T> acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic) {
            PopulateTranslators(acousticValue);
            return acousticValue.Select((av, ix) => new AcousticValuePair<T>(anchoredProperty, _translators[ix], anchoredProperty == AnchoredAcousticProperty.Acoustic ? av : _translators[ix].ConvertAcousticToDigital(av))).ToArray();
        }

        public override IEnumerable<T> ConvertDigitalToAcoustic(IEnumerable<T> digitalValue) {
            PopulateTranslators(digitalValue);
            // The Select is lazy, so conversion happens when the result is enumerated, but the
            // translators were already added eagerly.
            return digitalValue.Select((val, ix) => _translators[ix].ConvertDigitalToAcoustic(val));
        }

        public override IEnumerable<T> ConvertAcousticToDigital(IEnumerable<T> acousticValue) {
            PopulateTranslators(acousticValue);
            return acousticValue.Select((val, ix) => _translators[ix].ConvertAcousticToDigital(val));
        }

        public abstract T ConvertElementDigitalToAcoustic(T digitalValue, int index);
        public abstract T ConvertElementAcousticToDigital(T acousticValue, int index);

        private void PopulateTranslators(IEnumerable<T> inputs) {
            // Starting at the current count means a call with three inputs after one with five
            // adds nothing, while after one with two it adds only index 2.
            int length = inputs.Count();
            for (int ix = _translators.Count; ix < length; ix++) {
                _translators.Add(new IndexBoundAcousticParameterTranslator(AssociatedParameterIdentifier, this, ix));
            }
        }

        /// <summary>
        /// Bound to one fixed position; it forwards each conversion to the owner's per-element
        /// method, passing that Index.
        /// </summary>
        private class IndexBoundAcousticParameterTranslator : AcousticParameterTranslator<T> {
            public readonly int Index;
            private readonly IndexedAcousticParameterTranslator<T> Owner;

            public IndexBoundAcousticParameterTranslator(ParameterIdentifier parameterIdentifier, IndexedAcousticParameterTranslator<T> owner, int index) : base(parameterIdentifier) {
                Index = index;
                Owner = owner;
            }

            public override T ConvertDigitalToAcoustic(T digitalValue) {
                return Owner.ConvertElementDigitalToAcoustic(digitalValue, Index);
            }

            public override T ConvertAcousticToDigital(T acousticValue) {
                return Owner.ConvertElementAcousticToDigital(acousticValue, Index);
            }
        }
    }
}
