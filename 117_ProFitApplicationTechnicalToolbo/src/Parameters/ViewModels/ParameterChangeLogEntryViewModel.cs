/*
 * Immutable record of one parameter change for the change log. It holds when the change happened,
 * the parameter identifier, its context, display name and index, and the values before and after.
 */
using System;

namespace ProFit.Application.TechnicalToolbox.Parameters.ViewModels
{
	public class ParameterChangeLogEntryViewModel : ViewModelBase
	{
		public DateTime TimeOfChange { get; }
		public string Context { get; }
		public string Name { get; }
		public int? Index { get; }
		public object OldValue { get; }
		public object NewValue { get; }

		public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier Identifier { get; }

		public ParameterChangeLogEntryViewModel( DateTime timeOfChange, PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier identifier, string context, string name, int? index, object oldValue, object newValue )
		{
			TimeOfChange = timeOfChange;
			Context = context;
			Name = name;
			Index = index;
			OldValue = oldValue;
			NewValue = newValue;
			Identifier = identifier;
		}
	}
}
