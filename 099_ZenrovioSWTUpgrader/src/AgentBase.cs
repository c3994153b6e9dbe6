/*
 * Upgrades an XML document through a chain of XSLT transforms stored as manifest resources, where
 * the last dotted segment of the root namespace is the version. Upgrade applies Patch and checks
 * that the namespace still names the agent's type. It then steps up one version per transform
 * until it reaches the newest one. Only at that version does it apply FinalPatch and Sort and
 * validate against the schema of every version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;
using Zenrovio.SWT.Upgrader.Extensions;

namespace Zenrovio.SWT.Upgrader
{
    public abstract class AgentBase
    {
        public int CurrentVersion => (int)GetCurrentVersion();

        /// <summary>
        /// Takes the highest target among the embedded upgrade transforms. For
        /// "....XSLT.Upgrade3to4.xslt", ".xslt" is dropped, the last segment "Upgrade3to4" is kept,
        /// and the part after "to" gives 4. First throws if no such resource exists.
        /// </summary>
        protected virtual uint GetCurrentVersion()
        {
            return
                Assembly.GetExecutingAssembly()
                    .GetManifestResourceNames()
                    .Where(name => name.Contains(".xslt"))
                    .Select(name => name.Remove(name.Length - 5))
                    .Select(fullName=>fullName.Split('.').Last())
                    .Where(name=>name.Contains("Upgrade"))
                    .Select(name => new {Version = uint.Parse(name.Split(new[] { "to" }, StringSplitOptions.None)[1]) })
                    .OrderByDescending(a=>a.Version)
                    .First().Version;
        }

        /// <summary>
        /// For example, the LPI Agent with "Patch" gives
        /// "Zenrovio.SWT.Upgrader.Piccolo.LPI.XSLT.Patch.xslt".
        /// </summary>
        internal string GenerateXsltPath(string fileName)
        {
            return GetType().Namespace + ".XSLT." + fileName + ".xslt";
        }


        internal string GenerateXsltPath(State state)
        {
            return GenerateXsltPath(state.ToString());
        }

        /// <summary>
        /// Defaults to the last namespace segment in upper case, e.g. "LPI".
        /// </summary>
        protected virtual string UpgradeType => GetType().Namespace.Split('.').Last().ToUpperInvariant();

        /// <summary>
        /// Climbs one version per call: a version-2 document with target 4 goes through Upgrade2to3
        /// and Upgrade3to4 before the versions match. upgraded turns true only if at least one step
        /// ran, and a document above the target throws.
        /// </summary>
        private XDocument Upgrade(XDocument xDocument, int targetVersion, ref bool upgraded)
        {
            var version = GetVersion(xDocument);
            if (targetVersion > CurrentVersion)
            {
                throw new ArgumentException($"Error: target version {targetVersion} is greater than current maximum of {CurrentVersion}");
            }
            if (version > targetVersion)
            {
                throw new ArgumentException($"Unable to upgrade {UpgradeType} version {version} to target version {targetVersion}.");
            }
            if (version < targetVersion)
            {
                upgraded = true;
                using (var xSLT = GetUpgradeTransform(version))
                {
                    return Upgrade(xDocument.Transform(xSLT), targetVersion, ref upgraded);
                }
            }

            // A target below the newest version skips FinalPatch, Sort and validation.
            if (targetVersion != CurrentVersion) return xDocument;

            var upgradedXml = xDocument.FinalPatch(this).Sort(this);
            var exceptions = Validate(upgradedXml);
            if (exceptions.Any()) throw new UpgradeFailedException("Upgrade failed", exceptions);
            return upgradedXml;
        }

        /// <summary>
        /// Needs one dotted namespace segment equal to UpgradeType, case included, and a version
        /// not above CurrentVersion. A non-numeric last segment makes int.Parse throw.
        /// </summary>
        public bool CanProcess(XDocument xDocument)
        {
            var spaces = xDocument.Root.Name.Namespace.ToString().Split('.');
            if (int.Parse(spaces.Last()) > CurrentVersion) return false;
            return spaces.Contains(UpgradeType);
        }

        private int GetVersion(XDocument xDocument)
        {
            return int.Parse(xDocument.Root.Name.Namespace.ToString().Split('.').Last());
        }

        private Stream GetUpgradeTransform(int version)
        {
            var fileName = GenerateXsltPath($"Upgrade{version}to{version+1}");
            return GetManifestResource(fileName);
        }

        /// <summary>
        /// Tries the concrete agent's assembly, then the calling one, and returns null if neither
        /// holds the resource.
        /// </summary>
        private Stream GetManifestResource(string resourceName)
        {
            var stream = GetType().Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);
            }

            return stream;
        }

        public XDocument Transform(XDocument xDocument, string resourceName)
        {
            using (var xslStream = GetManifestResource(resourceName))
            {
                return xDocument.Transform(xslStream);
            }
        }

        public XDocument Upgrade(XDocument xDocument, ref bool upgraded)
        {
            var patched = Transform(xDocument, GenerateXsltPath(State.Patch));
            if (!patched.Root.Name.Namespace.NamespaceName.ToUpperInvariant().Contains(UpgradeType))
            {
                //patch failed
                throw new UpgradeFailedException("Patch failed");
            }
            return Upgrade(patched, CurrentVersion, ref upgraded);
        }

        /// <summary>
        /// Loads the schema of every version from 0 to CurrentVersion into one set. Read errors and
        /// validation errors share one list, and an empty list means the document is valid.
        /// </summary>
        public IList<XmlSchemaException> Validate(XDocument xDocument)
        {
            var exceptions = new List<XmlSchemaException>();
            var schemaSet = new XmlSchemaSet();
            for (var version = 0; version <= CurrentVersion; version++)
            {
                using (var schema = GetSchema(version))
                {
                    schemaSet.Add(XmlSchema.Read(schema, (o, e) => { exceptions.Add(e.Exception); }));
                }
            }

            schemaSet.Compile();

            xDocument.Validate(schemaSet, (sender, e) => { exceptions.Add(e.Exception); });
            return exceptions;
        }

        /// <summary>
        /// The leading dot keeps version 1 from matching ".11.xsd". Single throws when zero or
        /// several resources match.
        /// </summary>
        public Stream GetSchema(int version)
        {
            var fileName =
                GetType().Assembly.GetManifestResourceNames()
                    .Single(name => name.EndsWith("." + version + ".xsd"));

            return GetManifestResource(fileName);
        }

        /// <summary>
        /// Member names become the resource file names built by GenerateXsltPath.
        /// </summary>
        internal enum State
        {
            Patch,
            FinalPatch,
            Sort
        }
    }
}
