using ProFit.Framework.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// Stores device names of devices that are created on the VeriFit therapy screen.
    /// </summary>
    [DataContract]
    public class VerifitDeviceNames : IPersistedSettings
    {
        #region members

        // Used DataMemberAttribute to make sure it is always deserialized to the same member
        // To enable mixing XML and binary serialization we need to force the name of the member
        [DataMemberAttribute(Name = "DeviceNames")]
        readonly HashSet<DeviceName> _deviceNames = new HashSet<DeviceName>();

        /// <summary>
        /// Lazy loads the file once, on first access to Instance, and not when the type is first
        /// touched.
        /// </summary>
        static readonly Lazy<VerifitDeviceNames> _verifitDeviceNames = new Lazy<VerifitDeviceNames>(() => Load(VerifitDeviceNamesFilename));

        #endregion members

        #region static

        public static string VerifitDeviceNamesFilename
        {
            get { return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "VerifitDeviceNames.xml"); }
        }

        public static VerifitDeviceNames Instance
        {
            get
            {
                return _verifitDeviceNames.Value;
            }
        }

        #endregion static

        /// <summary>
        /// Gets the list of device names.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<DeviceName> DeviceNames{ get { return _deviceNames; } }

        /// <summary>
        /// Adds or updates a single DeviceName to the HashSet.
        /// </summary>
        /// <param name="deviceName">The device name to add or update.</param>
        public void AddOrUpdateDeviceName(DeviceName deviceName)
        {
            // Add returns false when an entry with the same ID exists, because DeviceName equality
            // is by ID only. In that case only the name on the stored entry changes.
            if (!_deviceNames.Add(deviceName))
            {
                _deviceNames.First(x => x.ID == deviceName.ID).Name = deviceName.Name;
            }
        }

        /// <summary>
        /// Deletes the name of the device with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the device.</param>
        public void DeleteDeviceName(string id)
        {
            // Removes every entry with a matching ID; an unknown ID leaves the set unchanged.
            _deviceNames.RemoveWhere(x => x.ID == id);
        }

        /// <summary>
        /// Gets the device name by the specified ID.
        /// </summary>
        /// <param name="id">The ID.</param>
        public DeviceName this[string id]
        {
            get { return GetDeviceName(id); }
        }

        DeviceName GetDeviceName(string id)
        {
            // Returns null when no entry has this ID.
            return _deviceNames.FirstOrDefault(x => x.ID == id);
        }

        [XmlIgnore]
        public string FileName
{
    get;
    set;
        }

        /// <summary>
        /// Loading by path gives a separate instance from Instance; edits to one are not seen in
        /// the other.
        /// </summary>
        public static VerifitDeviceNames Load(string fileName)
{
    return PersistedSettingsHelper<VerifitDeviceNames>.Load(fileName);
}

public void Save()
{
    PersistedSettingsHelper<VerifitDeviceNames>.Save(this);
}
    }
}
