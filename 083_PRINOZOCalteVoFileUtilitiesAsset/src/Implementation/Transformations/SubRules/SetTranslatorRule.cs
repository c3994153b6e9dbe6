/*
 * Switches a parameter to the translator named in the alteration when one is given.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class SetTranslatorRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.Translator != null;

        public override void Alter(FirmwareParameter parameter)
        {
            parameter.TranslatorName = Alteration.Translator;
            // This call comes after the name is changed, so the translator data matches the new
            // translator.
            LegacyFirmwareDefinitionEntityWrapper.UpdateTranslatorData(parameter);
        }
    }
}
