namespace ProFit.Framework.Utils
{
	/// <summary>
	/// An interface that "overrides" a string key with a non string key. 
	/// </summary>
	public interface IStringKeyOverride
	{
		/// <summary>
		/// A boolean that, when false, will utilize the <see cref="object.ToString"/> value.
		/// </summary>
		bool PositionStringAlreadyProvided { get; }
	}

	/// <summary>
	/// An interface that sub divides a <see cref="IStringKeyOverride"/> into one that contains a <see cref="ToolTipStringKey"/>.
	/// </summary>
	public interface IToolTipOverride : IStringKeyOverride
	{
		/// <summary>
		/// A tool tip string key, if one is available.
		/// </summary>
		string? ToolTipStringKey { get; }
	}
}
