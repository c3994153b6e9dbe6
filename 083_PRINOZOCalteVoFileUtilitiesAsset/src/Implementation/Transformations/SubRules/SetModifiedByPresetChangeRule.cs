/*
 * Sets a memory block's ModifiedByPresetChange flag from the alteration's text when present;
 * bool.Parse accepts "true" or "false" in any case and throws on anything else.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class SetModifiedByPresetChangeRule : MemoryBlockTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionMemoryBlockAlterationEntity alteration) => alteration.ModifiedByPresetChange != null;

        public override void Alter(MemoryBlock block)
        {
            block.ModifiedByPresetChange = bool.Parse(Alteration.ModifiedByPresetChange);
        }
    }
}
