using System;
using System.Globalization;
using System.Xml;

namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// The preferences document ("PFSNETUserPreferences"): each preference is an element, anywhere
    /// in the document, whose "id" attribute is the UserPreference number and whose "value"
    /// attribute holds the setting (its children, where it has any, are its options or its XML
    /// content). Setters report whether the stored value changed.
    /// </summary>
    public class UserPreferencesData
    {
        private readonly XmlDocument _document;

        public UserPreferencesData(XmlDocument document)
        {
            _document = new XmlDocument();
            _document.LoadXml(document.OuterXml);
        }

        public bool HasPreference(UserPreference preference)
        {
            return Find(preference) != null;
        }

        public string GetStringPreference(UserPreference preference)
        {
            return GetElement(preference).GetAttribute("value");
        }

        public int GetIntPreference(UserPreference preference)
        {
            return int.Parse(GetStringPreference(preference), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public bool GetBoolPreference(UserPreference preference)
        {
            return bool.Parse(GetStringPreference(preference));
        }

        public string GetOuterXmlPreference(UserPreference preference)
        {
            return GetElement(preference).OuterXml;
        }

        public bool SetStringPreference(UserPreference preference, string value)
        {
            var element = GetElement(preference);
            if (element.HasAttribute("value") && element.GetAttribute("value") == value)
            {
                return false;
            }

            element.SetAttribute("value", value);
            return true;
        }

        public bool SetIntPreference(UserPreference preference, int value)
        {
            return SetStringPreference(preference, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool SetBoolPreference(UserPreference preference, bool value)
        {
            return SetStringPreference(preference, value.ToString());
        }

        public bool SetInnerXmlPreference(UserPreference preference, string innerXml)
        {
            var element = GetElement(preference);
            var before = element.InnerXml;
            element.InnerXml = innerXml;
            return element.InnerXml != before;
        }

        public UserPreferencesData DeepClone()
        {
            return new UserPreferencesData(_document);
        }

        public override string ToString()
        {
            return _document.OuterXml;
        }

        private XmlElement Find(UserPreference preference)
        {
            return _document.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", (int)preference)) as XmlElement;
        }

        /// <summary>
        /// A preference the document lacks is an error of the defaults file.
        /// </summary>
        private XmlElement GetElement(UserPreference preference)
        {
            return Find(preference) ?? throw new ArgumentException($"The user preferences hold no '{preference}' ({(int)preference}).", nameof(preference));
        }
    }
}
