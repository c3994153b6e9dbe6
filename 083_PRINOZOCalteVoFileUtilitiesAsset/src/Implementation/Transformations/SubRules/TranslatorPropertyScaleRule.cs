/*
 * Stores the alteration's scale, parsed as a double with the invariant culture, under the "Scale"
 * translator property, replacing any existing value.
 */
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class TranslatorPropertyScaleRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.TranslatorPropertyScale != null;

        public override void Alter(FirmwareParameter parameter)
        {
            // Add would throw on an existing key, so an entry that is already present is
            // overwritten through the indexer. In either branch, "0.25" is stored as 0.25.
            if (parameter.TranslatorData.TranslatorProperties.ContainsKey("Scale"))
            {
                parameter.TranslatorData.TranslatorProperties["Scale"] = double.Parse(Alteration.TranslatorPropertyScale, CultureInfo.InvariantCulture);
            }
            else
            {
                parameter.TranslatorData.TranslatorProperties.Add("Scale", double.Parse(Alteration.TranslatorPropertyScale, CultureInfo.InvariantCulture));
            }
        }
    }
}
