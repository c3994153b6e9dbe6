/*
 * Maps a MemoryBlockAlteration element; WhenValue is the only attribute not marked to ignore a
 * missing value, and every value is kept as a raw string.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("MemoryBlockAlteration")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionMemoryBlockAlterationEntity
    {
        [YAXAttributeForClass]
        public string WhenValue { get; set; }
        /// <summary>
        /// Optional: a missing attribute raises no error and leaves the property null.
        /// </summary>
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string VersionConstraintIs { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string SizeInWords { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string ModifiedByPresetChange { get; set; }
    }
}
