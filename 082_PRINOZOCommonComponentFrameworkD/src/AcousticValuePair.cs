using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Maintains a pairing of an anchored acoustic path value and the digital path value that produces it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class AcousticValuePair<T> : ISerializable, IAcousticValuePair<T>, IAcousticValueCollectionConversion, IEquatable<AcousticValuePair<T>>
    {
        #region Export API

        /// <summary>Protects privately-held anchor value and provides single point for fetching, setting and serializing it.</summary>
        private T AnchorValue { set; get; }

        /// <summary>The <see cref="AcousticParameterTranslator{T}"/>, via which the current anchor value will be converted to/from the paired value.</summary>
        [NonSerialized]
        private readonly AcousticParameterTranslator<T> _translator;

        /// <summary>
        /// Used for hashing and for Equals; it defaults to a comparer that unpacks enumerables.
        /// </summary>
        [NonSerialized]
        private readonly IEqualityComparer<T> _equalityComparer;

        /// <summary>Defines whether to convert the AnchorValue into a digital value or acoustic value (using the _translator value) when
        /// converting into paired value.</summary>
        private AnchoredAcousticProperty? _anchoredProperty { set; get; }

        /// <inheritdoc />
        public event EventHandler Changed;

        /// <inheritdoc />
        public AnchoredAcousticProperty AnchoredProperty
        {
            // Throws if the anchor was never set. This cannot happen for constructed instances.
            get
            {
                // this object is a model of a physical value pair.  Value pairs must eventually be anchored to either
                // digital or acoustic frames; there is no concept of unanchored values.  Once this anchor value has been set,
                // it cannot change since there is no way to convert a single concrete value in one frame to the other frame
                // using the translator.
                return _anchoredProperty.Value;
            }
            set
            {
                // Once the anchor has been set, a second assignment throws, even when it assigns
                // the same value.
                if (_anchoredProperty != null) { throw new InvalidOperationException("The AnchoredProperty of an acoustic parameter may only be set once."); }
                _anchoredProperty = value;
            }
        }

        /// <summary>
        /// Defines a single value, identified by input parameter requests and anchored in either the digital signal processing domain (digital) or in
        /// the external observable or measurable domain (acoustic).
        /// </summary>
        /// <param name="anchoredProperty">The initialization value of the <see cref="AnchoredProperty"/>.  Defines which value, the
        /// <see cref="AcousticValue"/> or <see cref="DigitalValue"/> defined in the constructor will be held and which will be
        /// calculated from the <see cref="AcousticParameterTranslator{T}"/> instance passed in the constructor.</param>
        /// <param name="translator">The translator used to convert the single concrete value into the other anchor property
        /// if the non-anchored property is requested.</param>
        /// <param name="anchoredValue">The concrete value held as the <see cref="AnchoredProperty"/> property of the parameter.</param>
        /// <param name="equalityComparer">Defines how to compare this to other AcousticValuePair<typeparamref name="T"/> instances.</param>
        /// <exception cref="ObjectNullException">The <see cref="translator"/> is null.</exception>
        public AcousticValuePair(
            AnchoredAcousticProperty anchoredProperty,
            AcousticParameterTranslator<T> translator,
            T anchoredValue,
            IEqualityComparer<T> equalityComparer = null)
        {
            // Fails when the translator is null, since the pair cannot convert without one.
            translator.ThrowIfNull(nameof(translator));
            AnchorValue = anchoredValue;
            _translator = translator;
            _anchoredProperty = anchoredProperty;
            _equalityComparer = equalityComparer ?? EnumerableUnpackingEqualityComparer<T>.Default;
            if (_translator is IAcousticParameterInRangeTranslator<T> inRangeTranslator) {
                // The incoming value is clamped into the parameter range before the pair is first
                // used.
                AnchorValue = inRangeTranslator.PutValueInParameterRange(anchoredProperty, AnchorValue);
            }

            // This subscription keeps the pair reachable from the translator; the finalizer
            // removes it.
            _translator.TranslationChanged += OnTranslationChanged;
        }

        /// <summary>
        /// Unsubscribes from the translator's <see cref="AcousticParameterTranslator{T}.TranslationChanged"/>
        /// event to free up children objects that have been orphaned.
        /// </summary>
        ~AcousticValuePair()
        {
            if (_translator != null) {
                _translator.TranslationChanged -= OnTranslationChanged;
            }
        }

        /// <summary>
        /// A change in translation can move the valid range, so the stored anchor is re-clamped
        /// before listeners are notified.
        /// </summary>
        private void OnTranslationChanged(object sender, EventArgs e)
        {
            if (_translator is IAcousticParameterInRangeTranslator<T> inRangeTranslator) {
                AnchorValue = inRangeTranslator.PutValueInParameterRange(_anchoredProperty.Value, AnchorValue);
            }

            Changed?.Invoke(this, EventArgs.Empty);
        }

        public T AcousticValue {
            get {
                switch (AnchoredProperty) {
                    case AnchoredAcousticProperty.Acoustic:
                        return AnchorValue;
                    default:
                        return _translator.ConvertDigitalToAcoustic(AnchorValue); }
            }
            set {
                CommonSet(value, AnchoredAcousticProperty.Acoustic); }
        }
        public T DigitalValue {
            get {
                switch (AnchoredProperty) {
                    case AnchoredAcousticProperty.Digital:
                        return AnchorValue;
                    default:
                        return _translator.ConvertAcousticToDigital(AnchorValue); }
            }
            set {
                CommonSet(value, AnchoredAcousticProperty.Digital); }
        }
        /// <summary>
        /// Stores a value that arrived in either frame, converting it into the anchor frame when
        /// needed. Changed is raised only if the stored anchor actually differs.
        /// </summary>
        private void CommonSet(T inputValue, AnchoredAcousticProperty inputCameFrom)
        {
            T tempAnchorValue;
            // actual assignment--if desired value into anchor type, we should assign directly; otherwise, convert first
            if (inputCameFrom == AnchoredProperty) {
                tempAnchorValue = inputValue;
            }
            else if (!(_translator is NoopParameterTranslator<T>)) {
                // The input is converted into the anchor's frame: an acoustic input becomes
                // digital, and anything else becomes acoustic.
                switch (inputCameFrom) {
                    case AnchoredAcousticProperty.Acoustic:
                        tempAnchorValue = _translator.ConvertAcousticToDigital(inputValue);
                        break;
                    default:
                        tempAnchorValue = _translator.ConvertDigitalToAcoustic(inputValue);
                        break;
                }
            }
            else {
                return;
            }

            if (_translator is IAcousticParameterInRangeTranslator<T> inRangeTranslator) {
                tempAnchorValue = inRangeTranslator.PutValueInParameterRange(AnchoredProperty, tempAnchorValue);
            }

            // This comparison uses the default comparer, not _equalityComparer. For reference-type
            // collections it therefore compares references.
            if (!EqualityComparer<T>.Default.Equals(AnchorValue, tempAnchorValue)) {
                AnchorValue = tempAnchorValue;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads and writes go through the frame properties, so writes get the same clamping and
        /// change notification.
        /// </summary>
        public T AnchoredValue {
            get {
                switch (AnchoredProperty)
                {
                    case AnchoredAcousticProperty.Acoustic:
                        return AcousticValue;
                    default:
                        return DigitalValue;
                }
            }
            set
            {
                switch (AnchoredProperty)
                {
                    case AnchoredAcousticProperty.Acoustic:
                        AcousticValue = value;
                        break;
                    default:
                        DigitalValue = value;
                        break;
                }
            }
        }

        public override bool Equals(object obj) => Equals(obj as AcousticValuePair<T>);

        public static bool operator !=(AcousticValuePair<T> lhs, AcousticValuePair<T> rhs)
        {
            // With a null left side, the result is true exactly when the right side is non-null.
            if (ReferenceEquals(lhs, null))
                return !ReferenceEquals(rhs, null);
            return !lhs.Equals(rhs);
        }

        public static bool operator ==(AcousticValuePair<T> lhs, AcousticValuePair<T> rhs)
        {
            if (ReferenceEquals(lhs, null))
                return ReferenceEquals(rhs, null);
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// 397 is an odd multiplier, and unchecked lets the combination wrap around instead of
        /// throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked {
                var hashCode = _equalityComparer.GetHashCode(AcousticValue);
                hashCode = (hashCode * 397) ^ _equalityComparer.GetHashCode(DigitalValue);
                return hashCode;
            }
        }

        public bool Equals(AcousticValuePair<T> other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (ReferenceEquals(other, null))
                return false;

            // using the AcousticValue and DigitalValue properties instead of the anchor value alone
            // because we don't want a family of different AcousticValuePairs that may not really be equal except at a single frequency
            return _equalityComparer.Equals(AcousticValue, other.AcousticValue) &&
                   _equalityComparer.Equals(DigitalValue, other.DigitalValue) &&
                   _translator.AssociatedParameterIdentifier.Name == other._translator.AssociatedParameterIdentifier.Name;
		}

        public override string ToString()
        {
            return ToStringShared(DigitalValue, AcousticValue, AnchorValue);
        }

        /// <summary>
        /// Collections are printed as "D: [1, 2]  A: [3, 4]", and the trailing ", " is trimmed when
        /// there are entries.
        /// </summary>
        internal static string ToStringShared<TParam>(TParam digitalValue, TParam acousticValue, TParam anchorValue)
        {
            if (anchorValue is IEnumerable enumerableAnchor) {
                var toReturn = new StringBuilder();
                toReturn.Append("D: [");
                bool wroteSomething = false;
                foreach (var entry in digitalValue as IEnumerable) {
                    wroteSomething = true;
                    toReturn.Append(entry.ToString());
                    toReturn.Append(", ");
                }
                if (wroteSomething) {
                    toReturn.Remove(toReturn.Length - 2, 2);
                }
                toReturn.Append("]  A: [");
                wroteSomething = false;
                foreach (var entry in acousticValue as IEnumerable) {
                    wroteSomething = true;
                    toReturn.Append(entry.ToString());
                    toReturn.Append(", ");
                }
                if (wroteSomething) {
                    toReturn.Remove(toReturn.Length - 2, 2);
                }
                toReturn.Append("]");

                return toReturn.ToString();
            }
            else {
                return string.Format(CultureInfo.InvariantCulture, "D: {0}  A: {1}", digitalValue, acousticValue);
            }
        }
        #endregion // Export API

        #region IAcousticValuePair<T> explicit implementations
        object IAcousticValuePair.AcousticValue { get => AcousticValue; set => AcousticValue = (T)value; }
        object IAcousticValuePair.DigitalValue { get => DigitalValue; set => DigitalValue = (T)value; }
        object IAcousticValuePair.AnchoredValue { get => AnchoredValue; set => AnchoredValue = (T)value; }

        IAcousticValuePair IAcousticValuePair.Clone()
        {
            return Clone();
        }

        IReadOnlyAcousticValuePair IAcousticValuePair.ToReadOnly()
        {
            return ToReadOnly();
        }
        #endregion // IAcousticValuePair<T> explicit implementations

        #region IClonable Members

        public IAcousticValuePair<T> Clone()
        {
            // Don't allow equality comparer trickery for cloned objects.  Could pass on from current values, but better to
            // just not support the concept of cloning objects that are supposed to be equal to other collection members.
            var clonedAnchorValue = CloneService.Common.DeepClone(AnchorValue);
            return new AcousticValuePair<T>(AnchoredProperty, _translator, clonedAnchorValue);
        }

        public IReadOnlyAcousticValuePair<T> ToReadOnly()
        {
            // Both values are converted now, so the read-only copy does not change if the
            // translation changes later.
            return new ReadOnlyAcousticValuePair<T>(AnchoredProperty, DigitalValue, AcousticValue, _equalityComparer);
        }

        #endregion // IClonable Members

        #region Serialization
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("v", AnchorValue, typeof(T));
            info.AddValue("p", _anchoredProperty, typeof(AnchoredAcousticProperty));
        }
        public AcousticValuePair(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Only the anchor value and its frame are restored, and the translator is the no-op
            // one from the private constructor. A deserialized pair therefore returns its anchor
            // for both frames and ignores writes to the non-anchored frame.
            AnchorValue = (T)info.GetValue("v", typeof(T));
            _anchoredProperty = (AnchoredAcousticProperty)info.GetValue("p", typeof(AnchoredAcousticProperty));
        }

        // Empty ctr for serialization
        private AcousticValuePair()
        {
            // Until a real translator is attached, no conversion is possible.
            _translator = new NoopParameterTranslator<T>();
            _equalityComparer = EnumerableUnpackingEqualityComparer<T>.Default;
        }
        #endregion // Serialization

        #region IAcousticValueCollectionConversion
        public object ToDigitalCollection(object input)
        {
            var castCollection = CastToAvpCollection(input);
            return castCollection.SelectToList(avp => avp.DigitalValue);
        }
        public object ToAcousticCollection(object input)
        {
            var castCollection = CastToAvpCollection(input);
            return castCollection.SelectToList(avp => avp.AcousticValue);
        }
        public object ToAnchoredCollection(object input)
        {
            var castCollection = CastToAvpCollection(input);
            return castCollection.SelectToList(avp => (avp.AnchoredProperty == AnchoredAcousticProperty.Acoustic) ? avp.AcousticValue : avp.DigitalValue);
        }
        public object ToReadOnlyModeledCollection(object input)
        {
            var castCollection = CastToAvpCollection(input);
            return castCollection.SelectToList(avp => avp.ToReadOnly());
        }
        /// <summary>
        /// Every element must be an IAcousticValuePair&lt;T&gt;; otherwise Cast throws
        /// InvalidCastException.
        /// </summary>
        private static IReadOnlyList<IAcousticValuePair<T>> CastToAvpCollection(object input)
        {
            if (!(input is IEnumerable enumerableInput)) {
                throw new ArgumentException(
                    FormattableString.Invariant(
                        $"Cannot convert type {input.GetType()} to IEnumerable<IAcousticValuePair<{typeof(T)}>> because it is not a collection."),
                    nameof(input));
            }
            return enumerableInput.Cast<IAcousticValuePair<T>>().ToList();
        }
        #endregion // IAcousticValueCollectionConversion
    }
}
