/*
 * Exposes lookup lists taken from the LPI agent's newest schema. Create loads that schema, reduces
 * it with the ConvertSchemaData stylesheet and keeps the resulting root. The getters then query
 * that root for named enumerations and unit types, returned as name and description pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

// ReSharper disable InconsistentNaming
namespace Zenrovio.SWT.Upgrader.Piccolo.LPI
{
    public class SchemaData
    {
        private readonly XElement XmlData;

        private SchemaData(XElement xmlData)
        {
            XmlData = xmlData;
        }

        public static SchemaData Create()
        {
            return new SchemaData(GetXmlData());
        }

        public IEnumerable<Tuple<string, string>> GetDirection()
        {
            // Single throws unless exactly one enumeration is named "Direction"; the same holds
            // for the other enumeration getters and for unit-type names.
            return GetLabel(XmlData.Elements("enumeration").Single(d => d.Attribute("name").Value == "Direction"));
        }

        public IEnumerable<Tuple<string, string>> GetDomain()
        {
            return GetLabel(XmlData.Elements("enumeration").Single(d => d.Attribute("name").Value == "Domain"));
        }

        public IEnumerable<Tuple<string, string>> GetRefreshTypes()
        {
            return GetLabel(XmlData.Elements("enumeration").Single(d => d.Attribute("name").Value == "RefreshType"));
        }

        public IEnumerable<string> GetDimension()
        {
            // Yields the name attribute of each child of unit-types.
            return XmlData.Element("unit-types").Elements().Attributes("name").Select(att => att.Value);
        }

        public IEnumerable<Tuple<string, string>> GetLabelsAndDescriptions(string name)
        {
            return GetLabel(XmlData.Element("unit-types").Elements().Single(d => d.Attribute("name").Value == name));
        }
        private static IEnumerable<Tuple<string, string>> GetLabel(XElement enumeration)
        {
            // Each child must carry both name and description, or reading Value throws. The pairs
            // are produced lazily, when the result is enumerated.
            return enumeration.Elements().Select(d => Tuple.Create(d.Attribute("name").Value, d.Attribute("description").Value));
        }

        private static XElement GetXmlData()
        {
            var agent = new Agent();
            using (var stream = agent.GetSchema(agent.CurrentVersion))
            {
                return agent.Transform(XDocument.Load(stream), "Zenrovio.SWT.Upgrader.Piccolo.LPI.XSLT.ConvertSchemaData.xslt").Root;
            }
        }
    }
}
