/*
 * Presents a fixed list of child parameter value providers as one list-valued parameter. Setting a
 * value runs it through the parameter-to-value translator and checks that the element count
 * matches the number of children. It then writes each element to its child by index and caches the
 * value-to-parameter translation of those elements as the collection's own value. While
 * deserialization runs, or while translation yields null, the incoming value is parked in
 * _suspendedValue. It is replayed when DeserializationCompleted fires, when the value is next
 * read, or when either translator reports a change. Child changes made outside a set rebuild the
 * cached value and re-raise the change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	public class ParameterValueProviderCollection<T> : ParameterValueProviderBase<IReadOnlyList<T>>, IParameterValueProviderCollection<T>
	{
		#region fields
		private readonly IReadOnlyList<IParameterValueProvider<T>> _parameterValueProviders;
		/// <summary>
		/// Cached collection value, built by the value-to-parameter translator from the children's
		/// element values. It stays null until the first set, or until the first read after
		/// initialization.
		/// </summary>
		private IReadOnlyList<T> _untranslatedParameterValue;

		private readonly IValueTranslator<object, IReadOnlyList<T>> _parameterToValueTranslator;
		private readonly IValueTranslator<IReadOnlyList<T>, IReadOnlyList<T>> _valueToParameterTranslator;

		/// <summary>
		/// Becomes true in OnParameterValuesDeserialized. Until then the getter does not build a
		/// value from the children, and child change events are ignored.
		/// </summary>
		private bool _valuesHaveBeenInitialized;
		/// <summary>
		/// Holds a value that could not be applied yet because it arrived during deserialization or
		/// translated to null. It is cleared before being re-applied.
		/// </summary>
		private object _suspendedValue;
		/// <summary>
		/// True while children are being written, so their change events and any nested set calls
		/// return immediately.
		/// </summary>
		private bool _isValueBeingSet;
		#endregion

		public ParameterValueProviderCollection(IEnumerable<IParameterValueProvider<T>> parameterValueProviders, ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, IValueTranslator<object, IReadOnlyList<T>> parameterToValueTranslator, IValueTranslator<IReadOnlyList<T>, IReadOnlyList<T>> valueToParameterTranslator, ISingleParameterValueQuantizer<IReadOnlyList<T>> parameterValueQuantizer, string name) : base(serializationTransactionFactory, deserializationNotifier, parameterValueQuantizer, name)
		{
            _parameterValueProviders = parameterValueProviders.ThrowIfNull(nameof(parameterValueProviders)).AsReadOnlyList();

            _parameterToValueTranslator = parameterToValueTranslator.ThrowIfNull(nameof(parameterToValueTranslator));
            _valueToParameterTranslator = valueToParameterTranslator.ThrowIfNull(nameof(valueToParameterTranslator));

            // Every child's change event feeds OnChildParameterValueChanged, so an edit to one
            // element updates the whole collection value.
            foreach (var thisPvp in _parameterValueProviders)
                thisPvp.ParameterValueChanged += OnChildParameterValueChanged;

            // A change in either translator re-applies the pending or cached value, so the stored
            // value follows the new translation.
            _valueToParameterTranslator.TranslationChanged += OnTranslationChanged;
            _parameterToValueTranslator.TranslationChanged += OnTranslationChanged;

            DeserializationNotifier.DeserializationCompleted += OnParameterValuesDeserialized;
        }

        private void OnTranslationChanged(object sender, EventArgs e)
        {
            // A pending value takes precedence over the cached one. If deserialization is still
            // running, SetParameterValueFromObject simply parks it again.
            if (_suspendedValue != null)
            {
                OnParameterValuesDeserialized(this, EventArgs.Empty);
                return;
            }
            // Nothing has been set or read yet, so there is nothing to re-translate.
            if (_untranslatedParameterValue == null)
                return;
            SetParameterValueFromObject(_untranslatedParameterValue);
        }

        private void OnParameterValuesDeserialized(object sender, EventArgs eventArgs)
        {
            // Reaching this handler, even through a replay, marks the children's values as usable.
            _valuesHaveBeenInitialized = true;

            if(_suspendedValue == null)
                return;
            var valueToSet = _suspendedValue;
            // The value is cleared before it is applied, because SetParameterValueFromObject may
            // store it back here if translation still returns null.
            _suspendedValue = null;
            SetParameterValueFromObject(valueToSet);
        }

        public IEnumerator<IParameterValueProvider<T>> GetEnumerator()
        {
            return _parameterValueProviders.GetEnumerator();
        }
        
        #region IReadOnlyList<IParameterValueProvider<T>>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region ParameterValueProviderBase<IReadOnlyList<T>>
        public override IReadOnlyList<T> ParameterValue
        {
            get
            {
                if (_suspendedValue != null)
                {
                    // A pending value cannot be applied during deserialization or before the first
                    // completion, so the read throws instead of returning an older cached value.
                    if(DeserializationNotifier.IsDeserializing || !_valuesHaveBeenInitialized)
                        throw new InvalidOperationException("Attempted to obtain a parameter value before deserialization could finish. Name = " + Name);

                    // if we have suspended values we never finished the deserialization process so just to make sure everything is up to date, finish it off now
                    OnParameterValuesDeserialized(this, EventArgs.Empty);
                }

                // this is the case where we have not set any parameters and we are obtaining the default value of the collection
                // we need to translate the children's parameter values to the this parameter value
                if (_untranslatedParameterValue == null && _valuesHaveBeenInitialized)
                    _untranslatedParameterValue = _valueToParameterTranslator.Translate(_parameterValueProviders.SelectToReadOnlyList(p => p.ParameterValue));

                // otherwise we already have the _untranslatedParameterValue and can return it
                return _untranslatedParameterValue;
            }
          
            set
            {
                SetParameterValueFromObject(value);
            }
        }

        protected override void SetParameterValueFromObject(object value)
        {
            // Null is rejected before any state changes.
            value.ThrowIfNull(nameof(value));

            // prevent recursion into these methods
            if (_isValueBeingSet)
                return;
            
            // During deserialization the value is only stored. The last value stored wins, and it
            // is applied once deserialization completes.
            if (DeserializationNotifier.IsDeserializing)
            {
                _suspendedValue = value;
                return;
            }

            // Child writes, cache update and the change notification all run inside one
            // serialization transaction.
            using (SerializationTransactionFactory.BeginSerializationTransaction())
            {
                try
                {
                    _isValueBeingSet = true;

                    // A null translation means the value cannot be applied yet. It is parked, and
                    // the return still runs the finally block but skips
                    // NotifyParameterValueChanged.
                    var translatedValues = _parameterToValueTranslator.Translate(value);

                    if (translatedValues == null)
                    {
                        _suspendedValue = value;
                        return;
                    }

                    // ensure that we have the same number of parameter values as we have the number of child parameters to set
                    if (_parameterValueProviders.Count != translatedValues.Count)
                        throw new ArgumentException(FormattableString.Invariant($"Provided values must translate to the same number of elements as the collection. Collection holds {_parameterValueProviders.Count} elements and value has {translatedValues.Count} for parameter {Name}."), nameof(value));

                    // Reads return this translated element list rather than the object that was
                    // passed in.
                    _untranslatedParameterValue = _valueToParameterTranslator.Translate(translatedValues);

                    // Providers and values are paired by index. For example, three children and
                    // [a, b, c] set child 0 to a, child 1 to b and child 2 to c. Their change
                    // events are ignored because _isValueBeingSet is true.
                    var newParameterValues = _parameterValueProviders.ZipToArray(translatedValues, (parameterValue, newValue) => new { ParameterValue = parameterValue, NewValue = newValue });

                    foreach (var thisPair in newParameterValues)
                        thisPair.ParameterValue.ParameterValue = thisPair.NewValue;
                }
                finally
                {
                    // The guard is reset in finally so that a thrown count mismatch does not leave
                    // later sets ignored forever. IsInitialized is set even on that path.
                    _isValueBeingSet = false;
                    IsInitialized = true;
                }

                // One notification is raised for the whole collection, after every child holds its
                // new value.
                NotifyParameterValueChanged();
            }
        }
        #endregion

        public int Count
        {
            get { return _parameterValueProviders.Count; }
        }

        public IParameterValueProvider<T> this[int index]
        {
            get { return _parameterValueProviders[index]; }
        }
        
        private void OnChildParameterValueChanged(object sender, ParameterValueChangedEventArgs eventArgs)
        {
            // prevent recursion into these methods
            // if we are deserializing, we do not want to notify parameter value changed because its 
            //    either being cached from serialization or deserialized
            // if we are not notifying value changed then NumberToDecibel will not have the new value the next
            //    it tries to grab the value
            if (_isValueBeingSet || eventArgs.IsDeserializing || !_valuesHaveBeenInitialized)
                return;

            // The cached value is rebuilt from every child's current value, so a single element
            // edit shows in the list, and the child's event args are passed on.
            _untranslatedParameterValue = _valueToParameterTranslator.Translate(_parameterValueProviders.SelectToReadOnlyList(p => p.ParameterValue));
            NotifyParameterValueChanged(eventArgs);
        }
    }
}
