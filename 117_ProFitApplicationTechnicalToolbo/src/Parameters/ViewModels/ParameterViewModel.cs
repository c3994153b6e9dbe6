using Newtonsoft.Json;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox.Parameters.ViewModels
{
	/// <summary>
	/// Only members marked JsonProperty are serialized, so ParameterSource and HasChanged stay out
	/// of the JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class ParameterViewModel : ViewModelBase
	{
		[JsonProperty]
		public ParameterIdentifier Identifier { get; }

		[JsonProperty]
		public string Context => Identifier.Context;

		[JsonProperty]
		public string Name { get; }

		[JsonProperty]
		public int? Index { get; }

		[JsonProperty]
		public string Description { get; }

		public ParameterSource ParameterSource { get; }

		private bool _hasChanged;
		public bool HasChanged
		{
			get => _hasChanged;
			set => SetProperty(ref _hasChanged, value);
		}

		protected ParameterViewModel( ParameterIdentifier identifier, string name, int? index, string description, ParameterSource parameterSource ) : base()
		{
			Identifier = identifier;
			Name = name;
			Index = index;
			Description = description;
			ParameterSource = parameterSource;
		}

		public abstract bool SetValue( object value );
		public abstract object GetValue();

		/// <summary>
		/// Produces a delimited line of context, name, index and value; a null index contributes an
		/// empty field. The value is written in the invariant culture, so a decimal comma cannot split it.
		/// </summary>
		public string ToString( string separator ) => string.Join(separator, Identifier.Context, Identifier.Name, Index, System.Convert.ToString(GetValue(), System.Globalization.CultureInfo.InvariantCulture));
	}

	public class ParameterViewModel<T> : ParameterViewModel
	{
		private T _value;
		[JsonProperty]
		public T Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		public ParameterViewModel( ParameterIdentifier identifier, string name, int? index, string description, ParameterSource parameterSource, T initialValue ) : base(identifier, name, index, description, parameterSource)
		{
			Value = initialValue;
		}

		/// <summary>
		/// Throws InvalidCastException if the view hands back a value of another type than T.
		/// </summary>
		public override bool SetValue( object value )
		{
			// Since the view gives back an object, we need to typecast the underlying value.
			var realValue = (T)value;

			// Check for value changes in order to indicate parameter alterations
			if (!Equals(Value, realValue))
			{
				Value = realValue;
				// HasChanged is sticky: setting the value back to the original does not clear it,
				// and the return reports whether it has ever changed.
				HasChanged = true;
			}
			return HasChanged;
		}
		public override object GetValue() => Value;

		public override string ToString() => Value?.ToString() ?? "(null)";
	}
}
