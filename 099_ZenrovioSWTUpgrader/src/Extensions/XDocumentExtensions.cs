/*
 * Runs embedded XSLT resources over XDocuments. Transform compiles a stylesheet and returns its
 * output as a new document, while FinalPatch and Sort have the agent look up its own stylesheet of
 * that name.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace Zenrovio.SWT.Upgrader.Extensions
{
    public static class XDocumentExtensions
    {
        public static XDocument Transform(this XDocument xDocument, Stream resource, params Tuple<string, string>[] arguments)
        {
            var transform = new XslCompiledTransform();
            using (var reader = XmlReader.Create(resource))
            {
                // XsltSettings(true, false) allows the document() function and forbids embedded
                // script.
                transform.Load(reader, new XsltSettings(true, false), null);
            }

            XsltArgumentList argsList = new XsltArgumentList();
            foreach (var argument in arguments)
            {
                // Each tuple is a parameter name and value, added with no namespace.
                argsList.AddParam(argument.Item1, string.Empty, argument.Item2);
            }

            using (var memStream = new MemoryStream())
            {
                using (var reader = xDocument.CreateReader())
                {
                    transform.Transform(reader, argsList, memStream);
                }

                // Rewinds the buffer; otherwise Load would start at its end and find no XML.
                memStream.Position = 0;
                return XDocument.Load(memStream);

            }
        }

        internal static XDocument FinalPatch(this XDocument xDocument, AgentBase agent)
        {
            return agent.Transform(xDocument, agent.GenerateXsltPath(AgentBase.State.FinalPatch));
        }

        public static XDocument Sort(this XDocument xDocument, AgentBase agent)
        {
            return agent.Transform(xDocument, agent.GenerateXsltPath(AgentBase.State.Sort));
        }
    }
}
