/*
 * Maps a TreatAsInteger element whose Name attribute names one entry; null members are still
 * written when serializing.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("TreatAsInteger")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects |
                                   YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionTreatAsIntegerEntity
    {
        [YAXAttributeForClass]
        public string Name {get; set; }
    }
}
