/*
 * Copies an alteration's acoustic translator name onto a parameter whenever that value is present.
 * Unlike SetTranslatorRule, it does not refresh the parameter's translator data afterwards.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class SetAcousticTranslatorRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.AcousticTranslator != null;

        public override void Alter(FirmwareParameter parameter)
        {
            parameter.AcousticTranslatorName = Alteration.AcousticTranslator;
        }
    }
}
