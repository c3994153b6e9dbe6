/*
 * Maps a DualImageBlockRelation element whose two attributes name memory blocks that are paired as
 * images of each other, with an optional version constraint.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("DualImageBlockRelation")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionDualImageBlockRelationEntity
    {
        [YAXAttributeForClass]
        public string FirstImageBlock { get; set; }
        [YAXAttributeForClass]
        public string SecondImageBlock { get; set; }
        /// <summary>
        /// Optional attribute: when it is absent, no error is raised and the property stays null.
        /// </summary>
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string VersionConstraintIs { get; set; }
    }
}
