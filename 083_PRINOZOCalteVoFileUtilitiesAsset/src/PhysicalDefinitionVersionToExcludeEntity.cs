/*
 * VersionToExclude element holding one version string in its Value attribute.
 */
using YAXLib.Attributes;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializableType]
    [YAXSerializeAs("VersionToExclude")]
    public class PhysicalDefinitionVersionToExcludeEntity
    {
        [YAXAttributeForClass]
        public string Value { get; set; }
    }
}
