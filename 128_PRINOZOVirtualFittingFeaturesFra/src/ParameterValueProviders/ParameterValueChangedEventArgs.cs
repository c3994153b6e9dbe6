/*
 * Carries one flag with each parameter-changed notification, telling handlers whether the change
 * arose while deserialization was running or completing.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	public class ParameterValueChangedEventArgs: EventArgs
	{
		public bool IsDeserializing { get; }

		public ParameterValueChangedEventArgs(bool isDeserializing)
		{
			IsDeserializing = isDeserializing;
		}
	}
}
