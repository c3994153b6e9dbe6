/*
 * XML element DeletedBlock, whose Name attribute gives one memory block to delete.
 */
using YAXLib.Attributes;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializableType]
    [YAXSerializeAs("DeletedBlock")]
    public class PhysicalDefinitionDeletedBlockEntity
    {
        [YAXAttributeForClass]
        public string Name { get; set; }
    }
}
