/*
 * Maps a ParameterAlteration element: per-element overrides arrive as nested child entries, while
 * every other setting is an optional attribute kept as a raw string. Because each member ignores a
 * missing value, an element may carry any subset of settings, and the absent ones stay null; any
 * numeric or boolean meaning comes from whoever reads these strings.
 */
using System.Collections.Generic;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// The SerializeNullObjects option makes null members part of the output when writing, and a
    /// cyclic reference throws instead of recursing.
    /// </summary>
    [YAXSerializeAs("ParameterAlteration")]
    [YAXSerializableType(Options = YAXSerializationOptions.SerializeNullObjects | YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionParameterAlterationEntity
    {
        /// <summary>
        /// Not marked as an attribute, so it is read from child ElementAlteration elements rather
        /// than from the parent's attributes.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public List<PhysicalDefinitionParameterElementAlterationEntity> ElementIndices { get; set; }
        /// <summary>
        /// Every attribute below follows the same rule: a missing attribute raises no error and
        /// leaves a null property, so null signals the attribute was absent.
        /// </summary>
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string CheckFirmwareParameterPropertyName { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string WhenValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string Translator { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string VersionConstraintIs { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string IsReadOnly { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string DeserializeFromFile { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string TreatSignBitAsInteger { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string MaxValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string MinValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string AcousticTranslator { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string TranslatorPropertyScale { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string TranslatorIsImpliedNegative { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string TranslatorSignBitAssumed { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string DefaultValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string ElementCount { get; set; }
        /// <summary>
        /// Mask and fractional-bit settings come as input and result pairs, each an independent
        /// optional string, so one side can be given without the other.
        /// </summary>
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string InputMaskValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string ResultMaskValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string UpdateAllElementMasks { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string InputFractionalBitsValue { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string ResultFractionalBitsValue { get; set; }
    }
}
