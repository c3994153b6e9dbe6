/*
 * Stores an item's payload as a JSON string, written to the record as UTF-8 bytes with
 * serialization version 0. Reading Json first loads the payload when needed. Every write goes
 * through SetPersistedProperty, so changing the data marks the item dirty. Typed access goes
 * through VersionedJsonSerializable, and TryGetJsonValue reads one property without building the
 * whole object.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ProFit.Framework.Components;
using ProFit.Framework.Components.Json;
using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	public abstract class OfficeSystemJsonItem : OfficeSystemItem, IOfficeSystemJsonItem
	{
		private string _json = null;
		
		protected override byte CurrentSerializationVersion => 0;
		
		public OfficeSystemJsonItem(byte subType) 
			: base(subType) 
		{
		}

		public OfficeSystemJsonItem(IOfficeSystemItemRecord itemRecord) 
			: base(itemRecord) 
		{
		}

		private string Json
		{
			get
			{
				if (NeedsFetch)
				{
					Fetch(false);
				}

				return _json;
			}

			set
			{
				SetPersistedProperty<string>(ref _json, value);
			}
		}

		public bool HasData
		{
			get
			{
				// Whitespace-only JSON counts as no data.
				return !string.IsNullOrWhiteSpace(Json);
			}
		}

		public TData GetData<TData>() where TData : VersionedJsonSerializable<TData>, new()
		{
			if (!HasData)
			{
				return null;
			}

			return VersionedJsonSerializable<TData>.Deserialize(Json);
		}

		public void UpdateData<TData>(TData updatedData) where TData : VersionedJsonSerializable<TData>, new()
		{
			// A null argument clears the data.
			Json = updatedData?.Serialize();
		}

		public bool TryGetJsonValue<T>(string targetProperty, out T value)
		{
			value = default(T);
			if (!HasData)
			{
				return false;
			}

			using (StringReader stringReader = new StringReader(Json))
			using (JsonTextReader jsonReader = new JsonTextReader(stringReader))
			{
				while (jsonReader.Read())
				{
					if (jsonReader.TokenType == JsonToken.PropertyName)
					{
						// Matches the first property with that name at any depth, ignoring case;
						// for {"a":{"b":1}} and "B" the value is 1.
						if (string.Equals(jsonReader.Value?.ToString(), targetProperty, StringComparison.OrdinalIgnoreCase))
						{
							// Move to the value
							jsonReader.Read();

							// Deserialize JSON Value
							try
							{
								JsonSerializer serializer = new JsonSerializer();
								value = serializer.Deserialize<T>(jsonReader);
								return true;
							}
							catch
							{
								// A value that does not convert to T returns false without looking
								// for later matches.
								return false;
							}
						}
					}
				}
				return false;
			}
		}

		public void ClearData()
		{
			Json = null;
		}

		protected override string DeserializeItemData(MemoryStream itemDataStream, bool debug)
		{
			// An empty stream leaves the current JSON unchanged.
			if (itemDataStream.Length > 0)
			{
				using (StreamReader reader = new StreamReader(itemDataStream, Encoding.UTF8))
				{
					// This setter marks the item dirty, but Fetch clears the flag after
					// deserializing.
					Json = reader.ReadToEnd();		
				}

				if (debug)
				{
					// Only allocate when debugging (may be very large)
					return JToken.Parse(Json).ToString(Newtonsoft.Json.Formatting.Indented);
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null; // item data length == 0 :. return null
			}
		}

		protected override byte[] SerializeItemData()
		{
			// Null JSON saves a null payload, which a later Fetch skips as no data.
			if (Json == null)
			{
				return null;
			}

			return Encoding.UTF8.GetBytes(Json);
		}
	}
}
