/*
 * Writes the alteration's ImpliedNegative flag, parsed with bool.Parse, into the parameter's
 * translator property dictionary.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class TranslatorPropertyIsImpliedNegativeRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.TranslatorIsImpliedNegative != null;

        public override void Alter(FirmwareParameter parameter)
        {
            var isImpliedNegative = bool.Parse(Alteration.TranslatorIsImpliedNegative);

            // Add throws when the key already exists, so an existing entry is overwritten through
            // the indexer and only a missing key is added; both branches store the same value.
            if (parameter.TranslatorData.TranslatorProperties.ContainsKey("ImpliedNegative"))
            {
                parameter.TranslatorData.TranslatorProperties["ImpliedNegative"] = isImpliedNegative;
            }
            else
            {
                parameter.TranslatorData.TranslatorProperties.Add("ImpliedNegative", isImpliedNegative);
            }
        }
    }
}
