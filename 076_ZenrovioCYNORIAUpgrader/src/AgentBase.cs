/*
 * Upgrades an XML document from the version in its root namespace to the newest version found
 * among the embedded XSLT resources, then final-patches, sorts and schema-validates it. The public
 * Upgrade runs a Patch transform, checks that the namespace names this agent's type, and hands off
 * to the private Upgrade, which applies one UpgradeNtoN+1 stylesheet per recursive call. Derived
 * agents supply the namespace used to look up their transforms and may override the type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;
using Zenrovio.CYNORIA.Upgrader.Extensions;

namespace Zenrovio.CYNORIA.Upgrader
{
    public abstract class AgentBase
    {
        public int CurrentVersion => (int)GetCurrentVersion();

        /// <summary>
        /// Finds the highest target version in the resource names. For "A.XSLT.Upgrade3to4.xslt"
        /// the suffix is cut, leaving "A.XSLT.Upgrade3to4". The last segment "Upgrade3to4" is then
        /// split on "to", and parsing "4" gives 4. Resources from the whole executing assembly
        /// count, whatever their namespace. First throws if none match, and uint.Parse throws on a
        /// non-numeric tail.
        /// </summary>
        protected virtual uint GetCurrentVersion()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resources = assembly.GetManifestResourceNames();

            // This could use only xslt names ending with ".UpgradeXXtoYY.xslt, but that could introduce new bugs
            var xsltNames = resources.Where(name => name.Contains(".xslt"))
                                     .Select(name => name.Remove(name.Length - 5));

            var fullNameParts = xsltNames.Select(fullName => fullName.Split('.').Last())
                                         .ToList();

            var names = fullNameParts.Where(name => name.Contains("Upgrade"))
                                     .ToList();

            uint parseToUint(string name) => uint.Parse(name.Split(new[] { "to" }, StringSplitOptions.None)[1]);

            var aOP = names.Select(name => new { Version = parseToUint(name) });
            var bOP = aOP.OrderByDescending(a => a.Version);
            var cOP = bOP.First();

            return cOP.Version;
        }

        /// <summary>
        /// Each member's name is its XSLT file name, so State.Sort resolves to
        /// "&lt;namespace&gt;.XSLT.Sort.xslt".
        /// </summary>
        internal enum State { Patch, FinalPatch, Sort } // exposed for unit tests
        internal string GenerateXsltPath(string fileName) => GetType().Namespace + ".XSLT." + fileName + ".xslt"; // exposed for unit tests
        internal string GenerateXsltPath(State state) => GenerateXsltPath(state.ToString()); // exposed for unit tests

        /// <summary>
        /// Defaults to the last namespace segment in upper case, so a namespace ending ".Foo" gives
        /// "FOO".
        /// </summary>
        protected virtual string UpgradeType => GetType().Namespace.Split('.').Last().ToUpperInvariant();

        /// <summary>
        /// Going from version 3 to target 5 applies Upgrade3to4, recurses, applies Upgrade4to5 and
        /// recurses again. The method sets upgraded only when a step runs and never clears it.
        /// Final patch, sort and validation run only when the target is CurrentVersion, so they
        /// also run on documents already at that version.
        /// </summary>
        private XDocument Upgrade(XDocument xDocument, int targetVersion, ref bool upgraded)
        {
            var sourceVersion = GetVersion(xDocument);

            if (targetVersion > CurrentVersion)
                throw new ArgumentException($"Error: target version {targetVersion} is greater than current maximum of {CurrentVersion}");

            if (sourceVersion > targetVersion)
                throw new ArgumentException($"Unable to upgrade {UpgradeType} version {sourceVersion} to target version {targetVersion}.");

            if (sourceVersion < targetVersion)
            {
                upgraded = true;
                using (var upgradeTransform = GetUpgradeTransform(sourceVersion))
                    return Upgrade(xDocument.Transform(upgradeTransform), targetVersion, ref upgraded);
            }

            if (targetVersion != CurrentVersion)
                return xDocument;

            var finalPatch = xDocument.FinalPatch(this);
            var result = finalPatch.Sort(this);
            var validationFailures = Validate(result);
            if (validationFailures.Any())
                throw new UpgradeFailedException("Upgrade failed", validationFailures);

            return result;
        }

        /// <summary>
        /// Rejects documents newer than this agent supports. Otherwise it needs a namespace segment
        /// exactly equal to UpgradeType, case-sensitively, unlike the upper-cased substring check
        /// in the public Upgrade.
        /// </summary>
        public bool CanProcess(XDocument xDocument)
        {
            var namespaceSegments = xDocument.Root.Name.Namespace.ToString().Split('.');
            var version = namespaceSegments.Last();
            if (int.Parse(version) > CurrentVersion)
                return false;

            return namespaceSegments.Contains(UpgradeType);
        }

        /// <summary>
        /// The last dot-separated segment of the root namespace is the version, so "...INTERFACE.5"
        /// gives 5; int.Parse throws if it is not numeric.
        /// </summary>
        private int GetVersion(XDocument xDocument)
        {
            var namespaceSegments = xDocument.Root.Name.Namespace.ToString().Split('.');
            var version = namespaceSegments.Last();
            return int.Parse(version);
        }

        private Stream GetUpgradeTransform(int version)
        {
            var upgradeTransformName = GenerateXsltPath($"Upgrade{version}to{version + 1}");
            return GetManifestResource(upgradeTransformName);
        }

        /// <summary>
        /// Looks in the concrete agent's assembly first, and returns null if neither assembly holds
        /// the resource.
        /// </summary>
        private Stream GetManifestResource(string resourceName)
        {
            var resource = GetType().Assembly.GetManifestResourceStream(resourceName);

            // Ugly path to support unit tests
            if (resource == null)
                resource = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);

            return resource;
        }

        public XDocument Transform(XDocument xDocument, string resourceName)
        {
            using (var resource = GetManifestResource(resourceName))
                return xDocument.Transform(resource);
        }

        /// <summary>
        /// Patch runs before any version check, and its output must carry UpgradeType in its
        /// upper-cased root namespace.
        /// </summary>
        public XDocument Upgrade(XDocument xDocument, ref bool upgraded)
        {
            var patchedDocument = Transform(xDocument, GenerateXsltPath(State.Patch));

            var result = patchedDocument.Root.Name.Namespace.NamespaceName.ToUpperInvariant();
            if (!result.Contains(UpgradeType))
                throw new UpgradeFailedException("Patch failed");

            return Upgrade(patchedDocument, CurrentVersion, ref upgraded);
        }

        /// <summary>
        /// Schema-read and validation errors share one list; an empty result means valid against
        /// the schemas of versions 0 through CurrentVersion.
        /// </summary>
        public IList<XmlSchemaException> Validate(XDocument xDocument)
        {
            var validationItemList = new List<XmlSchemaException>();

            var schemas = new XmlSchemaSet();
            for (var i = 0; i <= CurrentVersion; i++)
            {
                using (var stream = GetSchema(i))
                    schemas.Add(XmlSchema.Read(stream, (o, e) => validationItemList.Add(e.Exception)));
            }

            schemas.Compile();
            xDocument.Validate(schemas, (sender, e) => validationItemList.Add(e.Exception));

            return validationItemList;
        }

        /// <summary>
        /// Single throws unless exactly one resource ends with ".{version}.xsd"; the dot keeps
        /// version 3 from matching "13.xsd".
        /// </summary>
        public Stream GetSchema(int version)
        {
            // Note: *.XX.xsd is not very unique, need to ignore *.UpgradeXX.XX.xsd

            var schemaName = GetType()
                .Assembly
                .GetManifestResourceNames()
                .Single(name => name.EndsWith("." + version + ".xsd"));

            return GetManifestResource(schemaName);
        }
    }
}
