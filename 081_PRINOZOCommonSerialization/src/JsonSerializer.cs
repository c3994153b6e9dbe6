/*
 * Serializes T as JSON with Newtonsoft.Json, with options for embedding type names, including
 * non-public members and indenting. Each Serialize and Deserialize call builds fresh settings from
 * the instance fields, so the two flags must match between writing and reading the same data. The
 * static Save and Load helpers go through SerializeToFile and DeserializeFromFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PRINOZO.Common.Serialization
{
	public class JsonSerializer<T>
		: ISerializer<T>
	{
		/// <remarks>
		/// Undocumented property, but DO NOT change it to autoproperty.  It MUST be settable after initial construction.
		/// </remarks>
		private Boolean _serializeTypeNames;

		/// <remarks>
		/// Undocumented property, but DO NOT change it to autoproperty.  It MUST be settable after initial construction.
		/// </remarks>
		private Boolean _serializePrivateMembers;

		/// <summary>
		/// Read only by Serialize; Deserialize accepts any formatting.
		/// </summary>
		private readonly Boolean _prettyPrint;

		public JsonSerializer(Boolean serializeTypeNames = false, Boolean serializePrivateMembers = false, Boolean prettyPrint = true)
		{
			_serializeTypeNames = serializeTypeNames;
			_serializePrivateMembers = serializePrivateMembers;
			_prettyPrint = prettyPrint;
		}

		#region Static Methods

		public static void Save(T instanceToSerialize, string filePath, Boolean serializeTypeNames = false, Boolean serializePrivateMembers = false, Boolean prettyPrint = true)
		{
			new JsonSerializer<T>(serializeTypeNames, serializePrivateMembers, prettyPrint).SerializeToFile(instanceToSerialize, filePath);
		}

		public static T Load(string filePath, Boolean serializeTypeNames = false, Boolean serializePrivateMembers = false)
		{
			// The object initializer can set the private fields because Load is inside the class;
			// prettyPrint stays true since it has no effect on reading.
			return new JsonSerializer<T>(false, false, true) { _serializeTypeNames = serializeTypeNames, _serializePrivateMembers = serializePrivateMembers }.DeserializeFromFile(filePath);
		}

		#endregion Static Methods

		public void Serialize(T instanceToSerialize, Stream target)
		{
			var settings = new JsonSerializerSettings { Formatting = _prettyPrint ? Formatting.Indented : Formatting.None };

			if (_serializeTypeNames)
			{
				// TypeNameHandling.All writes a $type property for every object and collection, so
				// derived types are read back as their own class.
				settings.TypeNameHandling = TypeNameHandling.All;
			}

			if(_serializePrivateMembers)
			{
				settings.ContractResolver = new NonPublicContractResolver();
			}

			// The writer is flushed but never disposed, so target stays open for the caller. The
			// UTF-8 encoding writes a byte order mark and throws on invalid characters instead of
			// replacing them.
			var sw = new StreamWriter(target, new UTF8Encoding(true/*emitBom*/, true/*throwOnInvalid*/));			
			var jsonSerializer = Newtonsoft.Json.JsonSerializer.Create(settings);			
			jsonSerializer.Serialize(sw, instanceToSerialize);
			sw.Flush();
		}

		public T Deserialize(Stream source)
		{
			var settings = new JsonSerializerSettings();

			if (_serializeTypeNames)
			{
				settings.TypeNameHandling = TypeNameHandling.All;
			}

			if(_serializePrivateMembers)
			{
				settings.ContractResolver = new NonPublicContractResolver();
			}

			var jsonSerializer = Newtonsoft.Json.JsonSerializer.Create(settings);
			// The StreamReader is not disposed, which leaves source open; it recognises the byte
			// order mark that Serialize writes.
			return (T)jsonSerializer.Deserialize(new StreamReader(source), typeof(T));
		}

		/// <summary>
		/// Exposes every instance property and field the type declares or inherits, public or not,
		/// except that GetProperties and GetFields do not return private members of base classes.
		/// </summary>
		private class NonPublicContractResolver
			: DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				var result = type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
					.Select(p => CreateProperty(p, memberSerialization))
					.Union(type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
					.Select(f => CreateProperty(f, memberSerialization)))
					.ToList();

				//We need to accommodate read-only properties here (private setter), because most of our private properties are read-only
				//But also readable properties here (private getter), for later serializing private members that have just private getters
				result.ForEach(p => { p.Writable = true; p.Readable = true; });

				return result;
			}
		}
	}
}
