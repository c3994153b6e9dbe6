using System;
using System.Xml.Serialization;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// Used to store the device name.
    /// </summary>
    [Serializable]
    public class DeviceName : IDeviceName
    {
        /// <summary>
        /// Both fields stay null until set; the parameterless constructor exists so serializers can
        /// create instances.
        /// </summary>
        private string id;
        private string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceName"/> class.
        /// </summary>
        public DeviceName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceName"/> class.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="name">The name.</param>
        public DeviceName(string id, string name)
        {
            ID = id;
            Name = name;
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        [XmlAttribute]
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses ID alone, to match Equals. Changing ID while the object is in a
            // HashSet leaves it in the wrong bucket. A null ID throws here.
            return ID.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // Equality uses ID only, so two entries with the same ID and different names are
            // equal. Any non-DeviceName gives null, which equals ID only when ID is null.
            return (obj as DeviceName)?.ID == ID;
        }
    }
}
