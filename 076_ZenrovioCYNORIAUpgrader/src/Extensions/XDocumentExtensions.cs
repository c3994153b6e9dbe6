/*
 * Runs an XSLT stream over an XDocument and reparses the output as a new document. FinalPatch and
 * Sort pick the agent's per-namespace stylesheet for that stage and pass it to the agent's
 * Transform.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

// ReSharper disable once CheckNamespace
namespace Zenrovio.CYNORIA.Upgrader.Extensions
{
    public static class XDocumentExtensions
    {
        /// <summary>
        /// Loads the stylesheet with document() enabled and scripts disabled. Each tuple becomes a
        /// parameter with an empty namespace URI.
        /// </summary>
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

                // Rewinds to the start so Load reads the output just written, not from the end.
                memstream.Position = 0;

                return XDocument.Load(memstream);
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
