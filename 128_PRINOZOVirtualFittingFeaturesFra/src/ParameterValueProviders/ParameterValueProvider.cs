/*
 * Holds one parameter value in a field and raises the base change notification only when the value
 * really changes. The setter compares old and new with an unpacking comparer and rejects later
 * changes to a read-only parameter. It can also snap the value through the quantizer, and it lets
 * subclasses react in OnParameterValueChanged before anyone is notified. While deserialization is
 * running the notification is deferred: a flag is set, and one notification is sent when the
 * deserialization notifier reports completion.
 */
using System;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	public class ParameterValueProvider<T> : ParameterValueProviderBase<T>
	{
		private readonly bool _snapToNearestQuantizedValue;
		private T _parameterValue;
		private bool _hasSuspendedChanges;

		public ParameterValueProvider(
			ISerializationTransactionFactory serializationTransactionFactory,
			IDeserializationNotifier deserializationNotifier, 
			string name, 
			ParameterPermission parameterPermission = ParameterPermission.Unrestricted, 
			ISingleParameterValueQuantizer<T> parameterValueQuantizer = null,
			bool snapToNearestQuantizedValue = false)
			: base(serializationTransactionFactory, deserializationNotifier, parameterValueQuantizer, name, parameterPermission)
		{
			_snapToNearestQuantizedValue = snapToNearestQuantizedValue;
			if (_snapToNearestQuantizedValue)
			{
				// Snapping needs a quantizer, so construction fails early if none was supplied.
				ParameterValueQuantizer.ThrowIfNull(nameof(parameterValueQuantizer));
			}
			DeserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
			// Marks a notification as pending from the start, so a provider that is initialized
			// before deserialization completes still announces its value once at completion.
			SuspendParameterValueChangedEvent();
		}
	
		public override T ParameterValue
		{
			get => _parameterValue;
			set
			{
				// An equal value still marks the provider initialized, so assigning its current
				// value (even the default) counts as initialization but raises nothing.
				if (EnumerableUnpackingEqualityComparer<T>.Default.Equals(_parameterValue, value))
				{
					// only notify change if the Equals method returns false.
					IsInitialized = true;
					return;
				}
				// The first real assignment is allowed even for a read-only parameter; only
				// changes after initialization throw.
				if (IsInitialized && ParameterPermission == ParameterPermission.ReadOnly)
				{
					throw new InvalidOperationException(FormattableString.Invariant(
						$"Changing the value of the {Name} parameter value provider is not allowed because it is read-only."));
				}
				var originalValue = _parameterValue;
				_parameterValue = value;
				IsInitialized = true;
				if (_snapToNearestQuantizedValue)
				{
					_parameterValue = ParameterValueQuantizer.Quantize(_parameterValue);
				}
				// Runs after the field holds the new, possibly quantized value; the original is
				// passed so overrides can compare with it or unhook from it.
				OnParameterValueChanged(originalValue);
                // wait until after parameter itself is changed before notifying changes.. this allows the parameter to notify
				// changes as it subscribes to its changed event in OnParameterValueChanged after the actual value is changed.
				if (DeserializationNotifier.IsDeserializing)
				{
					SuspendParameterValueChangedEvent();
				}
				else
				{
					NotifyParameterValueChanged();
				}
			}
		}

		protected virtual void OnParameterValueChanged(T originalValue)
		{ 
		}

		protected override void SetParameterValueFromObject(object value)
		{
			// Null passes only when T can hold null; for example, with T = int a null value throws
			// here instead of failing at the cast.
			if (!(value is T) && !(value == null && default(T) == null))
			{
				throw new InvalidCastException(FormattableString.Invariant($"Cannot cast value {value} of type {value?.GetType()} to type {typeof(T)} for parameter {Name}."));
			}
			this.ParameterValue = (T)value;
		}

		private void SuspendParameterValueChangedEvent()
		{
			_hasSuspendedChanges = true;
		}

		private void OnDeserializationCompleted(object sender, EventArgs eventArgs)
		{
			// The flag is cleared in finally, so a throwing handler leaves no pending notification
			// to repeat at the next completion; an uninitialized provider keeps its flag.
			if (!_hasSuspendedChanges || !IsInitialized)
			{
				return;
			}
			try
			{
				NotifyParameterValueChanged();
			}
			finally
			{
				_hasSuspendedChanges = false;
			}
		}
	}
}
