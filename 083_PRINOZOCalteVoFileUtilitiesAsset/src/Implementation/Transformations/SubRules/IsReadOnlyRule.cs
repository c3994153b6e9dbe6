/*
 * Sets a parameter's read-only flag from an alteration whose IsReadOnly text is present, using
 * bool.Parse, which accepts "true" or "false" in any case and throws on anything else.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class IsReadOnlyRule : ParameterTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.IsReadOnly != null;

        public override void Alter(FirmwareParameter parameter)
        {
            parameter.IsReadOnly = bool.Parse(Alteration.IsReadOnly);
        }
    }
}
