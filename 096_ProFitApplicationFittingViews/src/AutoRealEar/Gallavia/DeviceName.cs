/*
 * A device ID and a display name, serialized as XML attributes. Instances compare and hash by ID
 * only, so two entries with the same ID but different names count as the same element in a set.
 */
using System;
using System.Xml.Serialization;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    [Serializable]
    public class DeviceName : IDeviceName
    {
        private string id;
        private string name;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create an instance before it sets
        /// the attributes.
        /// </summary>
        public DeviceName()
        {
        }

        public DeviceName(string id, string name)
        {
            ID = id;
            Name = name;
        }

        #region IDeviceName Members
        [XmlAttribute]
        public string ID
        {
            get { return id; }
            set { this.id = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }
        #endregion

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj as DeviceName)?.ID == ID;
        }
    }
}
