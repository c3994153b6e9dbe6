namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// This interface can be implemented by classes that serialize and
	/// deserialize OfficeSystemItems into an IActionWrapper object.
	/// </summary>
	public interface ISerializer
	{
		/// <summary>
		/// Serializes an item to an action
		/// </summary>
		/// <param name="item">OfficeSystemItem</param>
		/// <param name="action">IActionWrapper</param>
		void Serialize(OfficeSystemItem item, IActionWrapper action);

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		OfficeSystemToken DeserializeToken(IActionWrapper action);

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		OfficeSystemInfo DeserializeInfo(IActionWrapper action);

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		OfficeSystemItem DeserializeItem(IActionWrapper action);

		/// <summary>
		/// Deserializes an object from an IActionWrapper,
		/// additionally, can return the serialized Xml string
		/// representations and the private data length of the action.
		/// </summary>
		/// <param name="action">IActionWrapper object</param>
		/// <param name="infoString">Out string to hold serialized Info</param>
		/// <param name="itemString">Out string to hold serialized Item</param>
		/// <param name="length">Out int to hold length of privateData member (blob)</param>
		/// <returns></returns>
		OfficeSystemItem DeserializeItem(IActionWrapper action, ref string infoString, ref string itemString, ref int length);
	}
}
