/*
 * Maps a VolatileBlockRelation element linking a volatile block name to a non-volatile one; both
 * names are expected, while the version constraint may be absent.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("VolatileBlockRelation")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionVolatileBlockRelationEntity
    {
        [YAXAttributeForClass]
        public string Volatile { get; set; }
        [YAXAttributeForClass]
        public string NonVolatile { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string VersionConstraintIs { get; set; }
    }
}
