/*
 * Runs an XSLT stream over an XDocument with document() allowed and scripts off. Each argument is
 * passed as a parameter with an empty namespace URI, and the output is buffered in memory and
 * reparsed.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace Zenrovio.CYNORIA.Upgrader.LPI
{
    public static class TransformHelper
    {
        public static XDocument Transform(this XDocument xDocument, Stream resource, params Tuple<string, string>[] arguments)
        {
            var transform = new XslCompiledTransform();
            using (var reader = XmlReader.Create(resource))
                transform.Load(reader, new XsltSettings(true, false), null);

            var xsltArguments = new XsltArgumentList();
            foreach (var argument in arguments)
                xsltArguments.AddParam(argument.Item1, string.Empty, argument.Item2);

            using (var memstream = new MemoryStream())
            {
                using (var reader = xDocument.CreateReader())
                    transform.Transform(reader, xsltArguments, memstream);

                // Rewinding lets Load read the written output from its start.
                memstream.Position = 0;

                return XDocument.Load(memstream);
            }
        }
    }
}
