/*
 * Reads label lists from the current LPI schema. GetXmlData loads the newest schema, runs the
 * ConvertSchemaData stylesheet over it and keeps the result's root element. Each getter then picks
 * an enumeration by its name attribute, or a child of unit-types, and returns name and description
 * pairs for that element's children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zenrovio.CYNORIA.Upgrader.LPI
{
    public class SchemaData
    {
        readonly XElement XmlData;

        SchemaData(XElement xmlData)
        {
            this.XmlData = xmlData;
        }

        public static SchemaData Create()
        {
            return new SchemaData(GetXmlData());
        }

        public IEnumerable<Tuple<string, string>> GetDirection()
        {
            // Single throws if no enumeration, or more than one, has this name; an enumeration
            // without a name attribute makes .Value throw.
            var enumeration = this.XmlData.Elements("enumeration").Single(d => d.Attribute("name").Value == "Direction");
            return GetLabel(enumeration);
        }

        public IEnumerable<Tuple<string, string>> GetDomain()
        {
            var enumeration = this.XmlData.Elements("enumeration").Single(d => d.Attribute("name").Value == "Domain");
            return GetLabel(enumeration);
        }

        public IEnumerable<Tuple<string, string>> GetRefreshTypes()
        {
            var enumeration = this.XmlData.Elements("enumeration").Single(d => d.Attribute("name").Value == "RefreshType");
            return GetLabel(enumeration);
        }

        /// <summary>
        /// Returns the name of each child of unit-types in document order; Attributes skips
        /// children that have no name.
        /// </summary>
        public IEnumerable<string> GetDimension()
        {
            return XmlData.Element("unit-types").Elements()
                .Attributes("name")
                .Select(att => att.Value)
                ;
        }

        public IEnumerable<Tuple<string, string>> GetLabelsAndDescriptions(string name)
        {
            var unit_type = this.XmlData.Element("unit-types").Elements().Single(d => d.Attribute("name").Value == name);
            return GetLabel(unit_type);
        }

        /// <summary>
        /// Lazily evaluated, so a child without a name or description throws only when the sequence
        /// is enumerated.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> GetLabel(XElement enumeration)
        {
            return enumeration.Elements()
                    .Select(d => Tuple.Create(d.Attribute("name").Value, d.Attribute("description").Value));
        }

        static XElement GetXmlData()
        {
            // Every call to Create builds a new agent and reruns the schema load and stylesheet.
            var uc = new Zenrovio.CYNORIA.Upgrader.LPI.Agent();

            using (var stream = uc.GetSchema(uc.CurrentVersion))
            {
                return uc.Transform(XDocument.Load(stream), "Zenrovio.CYNORIA.Upgrader.LPI.XSLT.ConvertSchemaData.xslt").Root;
            }
        }
    }
}
