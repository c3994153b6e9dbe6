/*
 * Maps a RenameMemoryBank element that pairs a bank name to match with a new name, guarded by
 * optional lists of bank names.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("RenameMemoryBank")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionRenameMemoryBankEntity
    {
        [YAXAttributeForClass]
        public string WhenValue { get; set; }
        [YAXAttributeForClass]
        public string ToValue { get; set; }
        /// <summary>
        /// Written as one comma-separated attribute: "A,B" becomes the array {"A", "B"}; when the
        /// attribute is missing, the array stays null.
        /// </summary>
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [YAXCollection(YAXCollectionSerializationTypes.Serially, SeparateBy = ",")]
        public string[] UnlessBanksExists { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [YAXCollection(YAXCollectionSerializationTypes.Serially, SeparateBy = ",")]
        public string[] IfBanksExists { get; set; }
    }
}
