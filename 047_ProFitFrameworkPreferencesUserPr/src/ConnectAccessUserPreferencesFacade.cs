/*
 * Reads and writes the list of Verifit serial numbers to ignore during a scan, kept as a single
 * XML preference. The getter parses that XML and returns only the entries that parse as unsigned
 * integers. The setter rebuilds the XML from an array and stages it as a pending value.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Xml;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class ConnectAccessUserPreferencesFacade:CommonDelegateUserPreferencesFacade
    {
        #region Constructors and Destructors

        public ConnectAccessUserPreferencesFacade()
        {
        }

        #endregion

        #region Scan for Verifit ignore list

        /// <summary>
        /// Returns a new array on each read. Entries keep their original text, so "007" comes back
        /// as "007", not "7".
        /// </summary>
        public string[] IgnoreSerialNumberList
        {
            get
            {
                List<string> result = new List<string>();

                //Get the xml and create an xmldocument
                string xmlPreference = UserPrefManager.GetXmlPreference(UserPreference.IgnoreSerialNumberList);
                XmlDocument xmlDocument = new XmlDocument();
                // If the stored preference holds malformed XML, LoadXml throws, and the getter
                // does not catch the exception.
                xmlDocument.LoadXml(xmlPreference);

                //Parse the xml and load all the serial numbers, skipping any that are not valid numbers
                foreach (XmlElement node in xmlDocument.SelectNodes("//IgnoreSerialNumbers/SerialNumber"))
                {
                    ulong serialNumber;
                    // Entries such as "-5", "12a" or numbers above ulong.MaxValue fail TryParse
                    // and are dropped, so a list that was written can read back shorter.
                    if (ulong.TryParse(node.InnerText, out serialNumber))
                    {
                        //Add it to the return list
                        result.Add(node.InnerText);
                    }
                }

                return result.ToArray();
            }

            // Writes an IgnoreSerialNumberList root holding an IgnoreSerialNumbers element with
            // one SerialNumber child per entry, which is the shape the getter's XPath reads.
            // Entries are not checked, so duplicates and non-numeric text are stored exactly as
            // given.
            set
            {
                //Create an XmlDocument to hold the xml
                XmlDocument tempDoc = new XmlDocument();
                XmlElement root = tempDoc.CreateElement("IgnoreSerialNumberList");
                tempDoc.AppendChild(root);

                //Create the root node of the list
                XmlElement parentNode = tempDoc.CreateElement("IgnoreSerialNumbers");
                root.AppendChild(parentNode);

                //loop through the list
                foreach (string serialNumber in value)
                {
                    CreateTextElement(tempDoc, parentNode, "SerialNumber", serialNumber.ToString(CultureInfo.InvariantCulture));
                }

                //Set the xml
                UserPrefManager.SetPendingXmlPreference(UserPreference.IgnoreSerialNumberList, tempDoc.OuterXml);
            }
        }

        /// <summary>
        /// Appends an element that holds elementText as a text node. The XML DOM escapes the text
        /// when it is serialized.
        /// </summary>
        private void CreateTextElement(XmlDocument doc, XmlNode parentNode, string elementName, string elementText)
        {
            XmlElement newElement;
            XmlText textNode;

            newElement = doc.CreateElement(elementName);
            textNode = doc.CreateTextNode(elementText);
            parentNode.AppendChild(newElement);
            newElement.AppendChild(textNode);
        }

        #endregion
    }
}
