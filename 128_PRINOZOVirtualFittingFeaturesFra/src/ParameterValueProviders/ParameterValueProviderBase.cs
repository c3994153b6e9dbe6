/*
 * Provides the shared plumbing for parameter value providers: name, permission, initialization
 * state, an optional quantizer and the change event. Typed access goes through the abstract
 * ParameterValue, while untyped access through the non-generic interface goes to
 * SetParameterValueFromObject, so derived classes can validate or convert. Quantization requests
 * are forwarded to the supplied quantizer and throw when there is none. Every change notification
 * is raised inside a serialization transaction obtained from the factory.
 */
using System;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	public abstract class ParameterValueProviderBase<T> : IParameterValueProvider<T>, ISingleParameterValueQuantizer<T>
	{
		protected readonly string Name;

		protected readonly ISingleParameterValueQuantizer<T> ParameterValueQuantizer;
		protected readonly IDeserializationNotifier DeserializationNotifier;
		protected readonly ISerializationTransactionFactory SerializationTransactionFactory;

		/// <summary>
		/// Notify that the ParameterValue has changed
		/// </summary>
		protected void NotifyParameterValueChanged(ParameterValueChangedEventArgs eventArgs = null)
		{
			using (SerializationTransactionFactory.BeginSerializationTransaction())
			{
				// With no arguments passed, the flag is true during deserialization or while its
				// completion is being notified, so handlers can tell those changes from ordinary
				// edits.
				eventArgs ??= new ParameterValueChangedEventArgs(DeserializationNotifier.IsDeserializing || DeserializationNotifier.IsNotifyingDeserializationCompleted);
				ParameterValueChanged?.Invoke(this, eventArgs);
			}
		}

		public abstract T ParameterValue { get; set; }

		protected abstract void SetParameterValueFromObject(object value);

		protected ParameterValueProviderBase(ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, ISingleParameterValueQuantizer<T> parameterValueQuantizer, string name, ParameterPermission parameterPermission = ParameterPermission.Unrestricted)
		{
			// Name, notifier and transaction factory are required; the quantizer may be null,
			// which makes the provider non-quantizable.
			Name = name.ThrowIfNullOrWhiteSpace(nameof(name));
			DeserializationNotifier = deserializationNotifier.ThrowIfNull(nameof(deserializationNotifier));
			SerializationTransactionFactory = serializationTransactionFactory.ThrowIfNull(nameof(serializationTransactionFactory));
			ParameterValueQuantizer = parameterValueQuantizer;
			ParameterPermission = parameterPermission;
		}

		private void ThrowIfNotQuantizable()
		{
			if (!IsQuantizable)
			{
				throw new InvalidOperationException(FormattableString.Invariant($"Quantization is not supported for parameter {Name}"));
			}
		}
	
		object IParameterValueProvider.ParameterValue
		{
			get => ParameterValue;
			// Setting through the untyped interface does not assign directly; it lets the derived
			// type check and convert the object first.
			set => SetParameterValueFromObject(value);
		}

		public bool IsQuantizable => ParameterValueQuantizer != null;

		///<inheritdoc/>
		public event EventHandler<ParameterValueChangedEventArgs> ParameterValueChanged;

		public bool IsInitialized { get; protected set; }

		public ParameterPermission ParameterPermission { get; }

		public T Quantize(T parameterValue)
		{
			ThrowIfNotQuantizable();
			return ParameterValueQuantizer.Quantize(parameterValue);
		}

		/// <summary>
		/// Reports false instead of throwing when no quantizer exists, unlike QuantumValue below.
		/// </summary>
		public bool HasQuantumValue => ParameterValueQuantizer?.HasQuantumValue ?? false;

		public T QuantumValue
		{
			get
			{
				ThrowIfNotQuantizable();
				return ParameterValueQuantizer.QuantumValue;
			}
		}

		public override string ToString()
		{
			return FormattableString.Invariant($"{Name}: {this.ParameterValue}");
		}
	}
}
