/*
 * Persists device ID-to-name entries in an XML file under the local application data directory,
 * loaded lazily once as a shared Instance. Entries sit in a HashSet that uses DeviceName's ID-only
 * equality, so adding an existing ID renames that entry instead of duplicating it. Changes stay in
 * memory until Save is called. Two Json.NET converters are also defined here: one writes an
 * IPAddress as its string form, and the other writes an IPEndPoint as an object with Address and
 * Port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ProFit.Framework.Components;
using ProFit.Framework.Configuration;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    internal class IPAddressConverter : JsonConverter
    {
        #region Overrides

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // The token must be a string; IPAddress.Parse throws on text that is not a valid
            // address.
            return IPAddress.Parse((string)reader.Value);
        }

        #endregion
    }

    internal class IPEndPointConverter : JsonConverter
    {
        #region Overrides

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPEndPoint);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var point = (IPEndPoint)value;

            var jo = new JObject();
            // The address goes through the same serializer, so when IPAddressConverter is
            // registered it is written as a plain string, which ReadJson below reads back the same
            // way.
            jo.Add("Address", JToken.FromObject(point.Address, serializer));
            jo.Add("Port", point.Port);
            jo.WriteTo(writer);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            var address = jObject["Address"].ToObject<IPAddress>(serializer);
            // Port must be present and convertible to an integer, or this conversion throws.
            var port = (int)jObject["Port"];

            return new IPEndPoint(address, port);
        }

        #endregion
    }

    [DataContract]
    public class VerifitDeviceNames : IPersistedSettings
    {
        #region Specialized

        /// <summary>
        /// Lazy delays reading the file until Instance is first used. In its default thread-safe
        /// mode it loads the file only once, even when several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<VerifitDeviceNames> _verifitDeviceNames =
            new Lazy<VerifitDeviceNames>(() => Load(VerifitDeviceNamesFilename));

        public static string VerifitDeviceNamesFilename
        {
            // Recomputed on every read, but Instance uses the path only for its first load.
            get { return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "VerifitDeviceNames.xml"); }
        }

        public static VerifitDeviceNames Instance
        {
            get { return _verifitDeviceNames.Value; }
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Holds at most one entry per ID, because DeviceName equality looks only at ID.
        /// </summary>
        [DataMember(Name = "DeviceNames")]
        private readonly HashSet<DeviceName> _deviceNames = new HashSet<DeviceName>();

        #endregion

        #region Public Properties

        [XmlIgnore]
        public IEnumerable<DeviceName> DeviceNames
        {
            get { return _deviceNames; }
        }

        public void AddOrUpdateDeviceName(DeviceName deviceName)
        {
            // Add returns false when an entry with the same ID already exists. The stored entry
            // then takes the new name, and the passed object is not kept. For example, adding (A,
            // Left) and then (A, Right) leaves one entry, A, named Right.
            if(!_deviceNames.Add(deviceName))
            {
                _deviceNames.First(x => x.ID == deviceName.ID).Name = deviceName.Name;
            }
        }

        public void DeleteDeviceName(string id)
        {
            // Removes the entry with this ID, of which there is at most one. An unknown ID is
            // ignored.
            _deviceNames.RemoveWhere(x => x.ID == id);
        }

        /// <summary>
        /// Returns null when no entry has the ID.
        /// </summary>
        public DeviceName this[string id]
        {
            get { return GetDeviceName(id); }
        }

        private DeviceName GetDeviceName(string id)
        {
            return _deviceNames.FirstOrDefault(x => x.ID == id);
        }

        #endregion

        #region IPersistedSettings Implementation

        [XmlIgnore]
        public string FileName { get; set; }

        public static VerifitDeviceNames Load(string fileName)
        {
            return PersistedSettingsHelper<VerifitDeviceNames>.Load(fileName);
        }

        /// <summary>
        /// Writes the current set through the helper. Add, update and delete never save on their
        /// own, so callers must call this to keep their changes.
        /// </summary>
        public void Save()
        {
            PersistedSettingsHelper<VerifitDeviceNames>.Save(this);
        }

        #endregion
    }
}
