/*
 * Overwrites a memory block's size in words with the alteration's value, parsed as an unsigned
 * 32-bit integer with the invariant culture; negative, non-numeric or too-large text throws.
 */
using System.Globalization;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class SetSizeInWordsRule : MemoryBlockTransformSubRuleBase
    {
        public override bool IsApplicableTo(PhysicalDefinitionMemoryBlockAlterationEntity alteration) => alteration.SizeInWords != null;

        public override void Alter(MemoryBlock block)
        {
            block.SizeInWords = uint.Parse(Alteration.SizeInWords, CultureInfo.InvariantCulture);
        }
    }
}
