/*
 * Maps an ElementAlteration child of a parameter alteration; ElementIndex picks the element, and
 * the optional max, min and default strings hold that element's overrides.
 */
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [YAXSerializeAs("ElementAlteration")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionParameterElementAlterationEntity
    {
        /// <summary>
        /// ElementIndex is the only member without the ignore-missing rule.
        /// </summary>
        [YAXAttributeForClass]
        public string ElementIndex { get; set; }

        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string MaxValue { get; set; }

        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string MinValue { get; set; }

        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string DefaultValue { get; set; }
    }
}
