/*
 * Holds the transform rule sets for metadata and runs them against a
 * MetadataTransformationContext. It also answers whether a firmware source version is on the
 * exclusion list from the physical-definition settings. Sorting puts rule sets in ascending Phase
 * order, and ApplyTo runs every rule set that reports itself applicable, in the order of Rules.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class TransformationRuleCollection : TransformationRuleCollectionBase<ITransformRuleSet, MetadataTransformationContext>
    {
        private readonly HashSet<string> _versionsToExclude;

        public TransformationRuleCollection(IAssemblyService assemblyService, PhysicalDefinitionTransformationEntity physicalDefinitionTransformations, ParameterTransformationEntity parameterTransformations) : base(assemblyService, physicalDefinitionTransformations, parameterTransformations)
        {
            // Duplicate version strings in the settings collapse into one entry, and lookups are
            // exact, case-sensitive string matches.
            _versionsToExclude = new HashSet<string>();

            foreach (var v in physicalDefinitionTransformations.VersionsToExclude)
            {
                _versionsToExclude.Add(v.Value);
            }
        }

        protected override ITransformRuleSet[] Sort(IEnumerable<ITransformRuleSet> rules)
        {
            // OrderBy is stable, so rule sets in the same Phase keep their incoming order.
            return rules.OrderBy(rs => rs.Phase).ToArray();
        }

        public override void ApplyTo(MetadataTransformationContext context)
        {
            // Where is lazy, so each rule's IsApplicableTo runs just before that rule is applied
            // and sees the changes made by earlier rules.
            foreach (var rule in Rules.Where(r => r.IsApplicableTo(context)))
            {
                rule.Transform(context);
            }
        }

        public bool IsSourceToBeExcluded(IFirmwareConversionSource source)
        {
            // Compares source.Version.String against the excluded versions.
            return _versionsToExclude.Contains(source.Version.String);
        }
    }
}
