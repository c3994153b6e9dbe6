/*
 * Passes each ISerializer call to a new NoahSerializer, so no state carries over between calls.
 * Token and info reads use the cache context from the first constructor. Item reads use the target
 * item from the second constructor and no cache context.
 */
namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// This class serializes and deserializes an OfficeSystemItem to an action...
	/// If our form of binary serialization exist we can subclass this class with a
	/// special class called BinarySerializer :-)
	/// </summary>
	public class SerializationWrapper : ISerializer
	{
		private OfficeSystemItem _item;

		// we need to cache tokens by their action ids
		private SerializationCacheContext _serializationCacheContext;

		public SerializationWrapper(SerializationCacheContext cacheContext = null)
		{
			_serializationCacheContext = cacheContext;
		}

		public SerializationWrapper(OfficeSystemItem item)
		{
			_item = item;
		}

		/// <summary>
		/// Serializes an object to an IActionWrapper
		/// </summary>
		/// <param name="item">OfficeSystemItem</param>
		/// <param name="action">IActionWrapper</param>
		public void Serialize(OfficeSystemItem item, IActionWrapper action)
		{
			// A new serializer is made for the item on every call, so nothing from an earlier
			// serialization is reused.
			GetSerializer(item).Serialize(item, action);
		}

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		public OfficeSystemToken DeserializeToken(IActionWrapper action)
		{
			return GetSerializer(action, _serializationCacheContext).DeserializeToken(action);
		}

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		public OfficeSystemInfo DeserializeInfo(IActionWrapper action)
		{
			return GetSerializer(action, _serializationCacheContext).DeserializeInfo(action);
		}

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		public OfficeSystemItem DeserializeItem(IActionWrapper action)
		{
			// Item reads pass no cache context, so earlier failures are not remembered here.
			return GetSerializer(action).DeserializeItem(action);
		}

		public OfficeSystemItem DeserializeItem(IActionWrapper action, ref string infoString, ref string itemString, ref int length)
		{
			return GetSerializer(action).DeserializeItem(action, ref infoString, ref itemString, ref length);
		}

		private ISerializer GetSerializer(OfficeSystemItem item)
		{
			if (item == null) return null;
			return new NoahSerializer(item);
		}

		/// <summary>
		/// Each constructor sets either _item or the cache context, never both, so an instance
		/// built for one kind of read has null for the other.
		/// </summary>
		private ISerializer GetSerializer(IActionWrapper action, SerializationCacheContext cacheContext = null)
		{
			if (action == null) return null;
			return new NoahSerializer(_item, cacheContext);
		}
	}
}
