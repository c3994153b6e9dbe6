/*
 * Maps a RenameMemoryBlock element with WhenValue and ToValue attributes; neither is marked to
 * ignore a missing value, unlike the bank rename's optional lists.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("RenameMemoryBlock")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionRenameMemoryBlockEntity
    {
        [YAXAttributeForClass]
        public string WhenValue { get; set; }
        [YAXAttributeForClass]
        public string ToValue { get; set; }
    }
}
