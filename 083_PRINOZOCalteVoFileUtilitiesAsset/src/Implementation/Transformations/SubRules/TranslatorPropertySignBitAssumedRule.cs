/*
 * Stores the alteration's SignBitAssumed text, parsed with bool.Parse, as the "SignBitAssumed"
 * translator property of a parameter.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class TranslatorPropertySignBitAssumedRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.TranslatorSignBitAssumed != null;

        public override void Alter(FirmwareParameter parameter)
        {
            var signBitAssumed = bool.Parse(Alteration.TranslatorSignBitAssumed);

            // An existing key is overwritten through the indexer because Add throws when the key
            // is present. A parse failure throws before the dictionary is touched.
            if (parameter.TranslatorData.TranslatorProperties.ContainsKey("SignBitAssumed"))
            {
                parameter.TranslatorData.TranslatorProperties["SignBitAssumed"] = signBitAssumed;
            }
            else
            {
                parameter.TranslatorData.TranslatorProperties.Add("SignBitAssumed", signBitAssumed);
            }
        }
    }
}
