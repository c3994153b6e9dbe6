/*
 * Converts an OfficeSystemItem to and from an action's binary data. Serialize writes the token and
 * info into one UTF-8 XML document and the item into a second, compressed one. It places both
 * arrays in a BinaryData value and passes that, with the action, to PopulateActionProperties.
 * Deserialize reverses this: it takes the blob from the private data, or from the public data for
 * HIFittingLeft and HIFittingRight. It restores BinaryData through a binder that accepts only that
 * type, reads token and info, and inflates and reads the item when asked. A
 * SerializationCacheContext records tokens and infos per action ID, storing failures as null.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Xml;
using ProFit.Framework.Components.Xml;
using ProFit.OfficeSystem.Interfaces;
using BlobProvider = MineDex.OfficeSystem.RawDataProvider;

namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// This class serializes and deserializes an OfficeSystemItem to an action...
	/// If our form of binary serialization exist we can subclass this class with a
	/// special class called BinarySerializer :-)
	/// </summary>
	public partial class NoahSerializer : ISerializer
	{
		private const short NOAH3_FORMAT = 100;
		private const string TYPE = "Type";
		private const string TOKEN = "Token";
		private const string ITEM = "Item";
		private const string ASSEMBLY = "Assembly";
		private const string INFO = "Info";
		private const string ACTION_INFO = "ActionInfo";
		private const string TOKEN_ID = "TokenID";
		private const string TYPE_CODE = "TypeCode";
		private const string DESERIALIZE_ERROR = "An error has occurred Deserializing an IXmlTextSerializable object.";
		private const string XML_ERROR = "The object cannot be deserialized from the Xml provided.";
		private const string ACTION_TYPE_ERROR = "This type of item is not supported, and cannot be saved.";

		/// <summary>
		/// Results of the most recent Deserialize. _token and _info are reset at its start, but
		/// _item is not, so an item passed in is filled in place.
		/// </summary>
		private OfficeSystemToken _token;
		private OfficeSystemInfo _info;
		private OfficeSystemItem _item;

		// we need to cache tokens by their action ids
		private SerializationCacheContext _serializationCacheContext;

		/// <summary>
		/// Filled only by a Debug deserialization; they stay empty otherwise.
		/// </summary>
		private string _infoString = string.Empty;
		private string _itemString = string.Empty;

		/// <summary>
		/// When item is non-null, item deserialization writes into it. cacheContext may be null,
		/// which turns caching off.
		/// </summary>
		public NoahSerializer(OfficeSystemItem item, SerializationCacheContext cacheContext = null)
		{
			_item = item;
			_serializationCacheContext = cacheContext;
		}

		/// <summary>
		/// Serializes an object to an IActionWrapper
		/// </summary>
		/// <param name="item">OfficeSystemItem</param>
		/// <param name="action">IActionWrapper</param>
		public void Serialize(OfficeSystemItem item, IActionWrapper action)
		{
			MemoryStream msXml = null;
			MemoryStream msXmlInfo = null;
			MemoryStream msCompressedItem = null;

			XmlTextWriter assoWriter = null;
			XmlTextWriter itemWriter = null;

			BinaryData binaryData = new BinaryData();

			_item = item;

			try
			{
				msXml = new MemoryStream();
				msCompressedItem = new MemoryStream();
				msXmlInfo = new MemoryStream();

				// Both writers use UTF-8, and the Debug strings are decoded from the stored bytes
				// as UTF-8 to match.
				itemWriter = new XmlTextWriter(msXml, Encoding.UTF8);
				assoWriter = new XmlTextWriter(msXmlInfo, Encoding.UTF8);

				// The info XML is an ActionInfo element holding Token and then Info; ReadXml finds
				// these by element name.
				assoWriter.WriteStartDocument();
				assoWriter.WriteStartElement(ACTION_INFO);
				assoWriter.WriteStartElement(TOKEN);
				XmlTextSerializer.Serialize((IXmlTextSerializable)item.Token, assoWriter);
				assoWriter.WriteEndElement();
				assoWriter.WriteStartElement(INFO);
				XmlTextSerializer.Serialize(item.Info, assoWriter);
				assoWriter.WriteEndElement();
				assoWriter.WriteEndElement();
				assoWriter.WriteEndDocument();
				assoWriter.Flush();

				msXmlInfo.Seek(0, SeekOrigin.Begin);
				itemWriter.WriteStartDocument();
				XmlTextSerializer.Serialize(item, itemWriter);
				itemWriter.WriteEndDocument();
				itemWriter.Flush();
				// Rewinds so that compression reads the item XML from its start.
				msXml.Seek(0, SeekOrigin.Begin);
				// Only the item XML is compressed, tagged with ITEM; Deserialize expands it with
				// ExpandStream using the same tag, and the info XML stays uncompressed.
				msCompressedItem = OfficeSystemLibrary.CompressStream(msXml, ITEM, true);
				binaryData.Item = msCompressedItem.ToArray();
				binaryData.Info = msXmlInfo.ToArray();

				action.ActionGroup = item.ActionGroup;
				action.Description = item.FullDescription;

				// ActionGroup and Description are set first; PopulateActionProperties then
				// receives the binary data together with the item and its info.
				PopulateActionProperties(action, item.Info, binaryData, item);
			}
			finally
			{
				if (assoWriter != null) assoWriter.Close();
				if (itemWriter != null) itemWriter.Close();
				if (msXmlInfo != null) msXmlInfo.Close();
				if (msCompressedItem != null) msCompressedItem.Close();
				if (msXml != null) msXml.Close();
			}
		}

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		public OfficeSystemToken DeserializeToken(IActionWrapper action)
		{
			// Returns the cached or parsed token, or null if neither was obtained.
			Deserialize(action, DeserializationType.Token);
			return _token;
		}

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		public OfficeSystemInfo DeserializeInfo(IActionWrapper action)
		{
			// Null when decoding fails, or when a failure was already cached for this action ID.
			Deserialize(action, DeserializationType.Info);
			return _info;
		}

		/// <summary>
		/// Deserializes an object from an IActionWrapper
		/// </summary>
		/// <param name="action">IActionWrapper</param>
		public OfficeSystemItem DeserializeItem(IActionWrapper action)
		{
			// The length that Deserialize returns is dropped; only _item is returned.
			Deserialize(action, DeserializationType.Item);
			return _item;
		}

		public OfficeSystemItem DeserializeItem(IActionWrapper action, ref string infoString, ref string itemString, ref int length)
		{
			// Debug mode also captures the info and item XML as text. length is the blob's byte
			// count, or -1 when decoding failed or an earlier failure was cached. Callers ask for
			// a string by passing it as non-null.
			length = Deserialize(action, DeserializationType.Debug);
			if (infoString != null) infoString = _infoString;
			if (itemString != null) itemString = _itemString;
			return _item;
		}

		/// <summary>
		/// Deserializes the specified IActionWrapper instance, will only parse the Info or the Item,
		/// depending on the DeserializationType enum value specified.
		/// </summary>
		/// <param name="action">IActionWrapper instance to deserialize</param>
		/// <param name="type">The deserialization target to parse</param>
		private int Deserialize(IActionWrapper action, DeserializationType type)
		{
			int currentReadBytes;
			byte[] privateDataArr;
			MemoryStream msInfo = null;
			MemoryStream msItem = null;
			MemoryStream msItemInflated = null;
			MemoryStream msReference = null;
			XmlTextReader xtrInfo = null;
			XmlTextReader xtrItem = null;
			BinaryFormatter bf = new BinaryFormatter();

			// fields need to be reset...
			_token = null;
			// Clearing these keeps an earlier call's results on this instance out of this one;
			// _item stays as the deserialization target.
			_info = null;

			BinaryData binaryDataObject;

			IOfficeSystemToken cachedToken = null;
			// A cached entry for this action ID either ends the call with -1, when it holds null
			// from an earlier failure, or preloads _token. Parsing still follows and may replace
			// the token.
			if (_serializationCacheContext?.TryGetTokenByActionId(action.OriginalActionId, out cachedToken) ?? false)
			{
				// a cached null means the action could not be deserialized before
				if (cachedToken == null)
					return -1;

				// use cached value because it is not null
				_token = (OfficeSystemToken) cachedToken;
			}

			if (type > DeserializationType.Token)
			{
				// For Info and later modes, a cached null info also ends the call; a cached
				// non-null info is written straight into _info.
				if ((_serializationCacheContext?.TryGetInfoByActionId(action.OriginalActionId, out _info) ?? false) && _info == null)
				{
					// a cached null means the action could not be deserialized before
					return -1;
				}
			}

			Noah3DataTypeCode dataTypeCode = action.DataTypeCode;
			// Fitting actions keep the blob inside their public data, which RawDataProvider
			// extracts; every other code stores it as PrivateData.
			if (dataTypeCode == Noah3DataTypeCode.HIFittingLeft || dataTypeCode == Noah3DataTypeCode.HIFittingRight)
			{
				privateDataArr = BlobProvider.BlobProvider.CrackOpenFittingBlobToGetPrivateData(action.PublicData);
			}
			else
			{
				privateDataArr = action.PrivateData;
			}
			currentReadBytes = privateDataArr.Length;
			try
			{
				msReference = new MemoryStream(privateDataArr, 0, privateDataArr.Length);
				// The binder lets the formatter produce only BinaryData, so the blob must hold
				// exactly that struct.
				bf.Binder = new BinaryDataDeserializationBinder();
				binaryDataObject = (BinaryData)bf.Deserialize(msReference);

				msInfo = new MemoryStream(binaryDataObject.Info);
				xtrInfo = new XmlTextReader(msInfo);
				// Example: in Token mode with a cached token, ReadXml returns at the first
				// element, ActionInfo, because _token is already set; the same happens in Info
				// mode when both token and info were cached.
				ReadXml(xtrInfo, type);

				// Token and Info modes stop here, without touching the compressed item.
				if (type == DeserializationType.Token || type == DeserializationType.Info)
					return currentReadBytes;

				msItem = new MemoryStream(binaryDataObject.Item);
				msItemInflated = OfficeSystemLibrary.ExpandStream(msItem, ITEM);
				xtrItem = new XmlTextReader(msItemInflated);

				// With no target item, the already loaded item with the same token ID is reused;
				// if there is none, XmlTextSerializer receives null as the target.
				if (_item == null)
					_item = OfficeSystemRoot.Instance.FindExistingItem(_token.TokenID);

				_item = (OfficeSystemItem)XmlTextSerializer.Deserialize(_item, xtrItem);
				// Info and action metadata are applied after the item XML, so they take precedence
				// over it.
				_item.SetInfo(_info);
				_item.SetUserInitials(action.UserInitials);
				_item.SetLastModifiedDate(action.LastModifiedDate);
				_item.SetActionGroup(action.ActionGroup);

				// A fully read item is no longer partial and matches what is stored, so it is
				// marked as fetched and clean.
				_item.SetNeedsFetch(false);
				_item.SetDirty(false);

				if (type == DeserializationType.Item) return currentReadBytes;

				_itemString = Encoding.UTF8.GetString(msItemInflated.ToArray());
				_infoString = Encoding.UTF8.GetString(binaryDataObject.Info);

				return currentReadBytes;
			}
			catch (Exception)
			{
				// Any failure gives -1. If it happens before the token is read, a null token is
				// cached in the finally block, so later calls with the same context return -1 at
				// once.
				return -1;
			}
			finally
			{
				// Runs on every path that reached the try, whether it succeeded or failed. Info is
				// cached only in modes that read it, so a Token-only pass never records a null
				// info.
				_serializationCacheContext?.CacheActionToken(action.OriginalActionId, _token);
				if (type > DeserializationType.Token)
					_serializationCacheContext?.CacheActionInfo(action.OriginalActionId, _info);

				if (xtrItem != null) xtrItem.Close();
				if (xtrInfo != null) xtrInfo.Close();
				if (msReference != null) msReference.Close();
				if (msItem != null) msItem.Close();
				if (msInfo != null) msInfo.Close();
			}
		}

		/// <summary>
		/// Convenience method for substition. The asoc object may already be created,
		/// and it also could be fetched by the object, if this is a Load.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="type"></param>
		private void ReadXml(XmlReader reader, DeserializationType type)
		{
			// Scans elements in document order and recognises Token and Info by name. It returns
			// as soon as the current mode's targets are set, or else runs to the end.
			while (!reader.EOF)
			{
				reader.Read();
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == INFO)
					{
						// Token mode skips the Info element. Otherwise the reader steps into its
						// content, and the info gets the token read so far; Serialize writes Token
						// first, so the token is normally already set.
						if (type > DeserializationType.Token)
						{
							reader.Read();
							_info = (OfficeSystemInfo)XmlTextSerializer.Deserialize(reader);
							_info.Token = _token;
						}
					}
					else
					{
						if (reader.Name == TOKEN)
						{
							//move through element to the content node
							reader.Read();
							_token = (OfficeSystemToken)XmlTextSerializer.Deserialize(reader);
							// Links the token to an info read before it, so either element order
							// ends with both connected.
							if (_info != null) _info.Token = _token;
						}

						if (type == DeserializationType.Token && _token != null)
							return;

						// NO ERROR CHECKING HERE, WE LOOK PRETTY FOOLISH IF ONE OF THESE
						// FAILS TO LOAD... SOMETHING WRONG

						if (type == DeserializationType.Info && _info != null && _token != null)
							return;
					}
				}
			}
		}

		/// <summary>
		/// Maps stored type names to types for BinaryFormatter and admits only BinaryData,
		/// including data written under the old assembly and type names.
		/// </summary>
		private sealed class BinaryDataDeserializationBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Get rid of the Culture / PublicKeyToken stuff that might exist in
				// the string since we'll be searching by Type t where:
				// t.Assembly.FullName = "MyAssembly, Version=1.0.0.0"
				// t.FullName              = "MyNamespace.MyType"

				// split off the versioning information
				int i = assemblyName.IndexOf(',');
				if (i != -1) assemblyName = assemblyName.Substring(0, i);

				// Data saved by the old assembly carries the old type name, which is
				// mapped to the BinaryData type of this assembly.
				if (assemblyName == "Zenrovio.Inspire.OfficeSystem.Noah3Compatibility" &&
					typeName == "Zenrovio.Inspire.OfficeSystem.Noah3Compatibility.BinaryData")
				{
					return typeof (BinaryData);
				}
				else
				{
					// Any other name is resolved normally but rejected with SerializationException
					// unless it is this BinaryData type; a name that does not resolve gives null
					// and is rejected too.
					Type type = Type.GetType(string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0}, {1}", typeName, assemblyName));
					if (type != typeof(BinaryData))
						throw new SerializationException(DESERIALIZE_ERROR);
					return type;
				}
			}
		}
	}
}
