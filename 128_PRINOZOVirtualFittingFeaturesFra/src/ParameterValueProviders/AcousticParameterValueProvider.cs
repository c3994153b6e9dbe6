using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	/// <summary>
	/// Holds an acoustic value pair and relays changes made inside the current pair as its own
	/// ParameterValueChanged.
	/// </summary>
	public class AcousticParameterValueProvider<T> : ParameterValueProvider<IAcousticValuePair<T>>
	{
		public AcousticParameterValueProvider(
			ISerializationTransactionFactory serializationTransactionFactory, 
			IDeserializationNotifier deserializationNotifier, 
			string name
		) : base(serializationTransactionFactory, deserializationNotifier, name, ParameterPermission.Unrestricted, null)
		{
		}

		protected override void OnParameterValueChanged(IAcousticValuePair<T> originalValue)
		{
			// Subscriptions move from the old pair to the new one, so only the current pair's
			// changes are relayed.
			base.OnParameterValueChanged(originalValue);
			UnsubscribeFromAvpEvent(originalValue);
			SubscribeToAvpEvent(ParameterValue);
		}

		[SuppressMessage("ReSharper", "UseMethodIsNullMatch")]
		protected override void SetParameterValueFromObject(object value)
		{
			// Equality is checked against the raw object, so a bare T that equals the pair does
			// not count as the same and falls through.
			if(Equals(ParameterValue, value))
			{
				return;
			}

			if (value is IAcousticValuePair<T> avpValue)
			{
				ParameterValue = avpValue;
			}
			else
			{
				if (!(value is T))
				{
					throw new InvalidOperationException($"For this {nameof(AcousticParameterValueProvider<T>)}<T> the type is {typeof(T)} yet you are trying to set a value of type {value.GetType()}.  The value is {value}.");
				}

				if (ParameterValue != null)
				{
					// Updating the anchored value keeps the same pair instance and its
					// subscription; any notification comes from that pair's Changed event.
					ParameterValue.AnchoredValue = (T) value;					
				}
				else
				{
					// A pair is created only when none exists yet, anchored on the session fitting
					// frequency with a no-op translator.
					var newValuePair = new AcousticValuePair<T>(AnchoredAcousticProperty.Digital, new NoopParameterTranslator<T>(), (T) value);
					ParameterValue = newValuePair;
				}
			}
		}

		/// <summary>
		/// Both helpers accept null, because the first and cleared values are null.
		/// </summary>
		private void UnsubscribeFromAvpEvent(IAcousticValuePair avpOld)
		{
			if (avpOld != null)
			{
				avpOld.Changed -= AcousticValuePair_Changed;
			}
		}

		private void SubscribeToAvpEvent(IAcousticValuePair avpNew)
		{
			if (avpNew != null)
			{
				avpNew.Changed += AcousticValuePair_Changed;
			}
		}

		private void AcousticValuePair_Changed(object sender, EventArgs e)
		{
			// do not let the serialization notifier do its normal thing: to change the
			// event from ParameterValueChanged to ParameterValueChanged/Deserializing/Deserialized.
            // rather, assume that the serialization notifier is already doing something like that
            // with the state that the original AVP is in, so don't let it change the actual object
            // within this AVP or else change too many other attributes within this avp at once.
			using (SerializationTransactionFactory.BeginSerializationTransaction())
			{
				NotifyParameterValueChanged();				
			}
		}
	
	}
}
