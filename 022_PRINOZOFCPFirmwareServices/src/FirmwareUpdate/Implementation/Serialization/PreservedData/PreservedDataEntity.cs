/*
 * YAXLib entity for the preserved-data file. Only members marked YAXSerializableField are
 * serialized, and each list is written as repeated elements preceded by an XML comment.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("PreservedData")]
    public class PreservedDataEntity
    {
        [YAXSerializableField]
        [YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "Memory")]
        [YAXComment("Memory blocks whose contents should not be backed up or restored.")]
        public List<ExcludedMemoryBlockEntity> ExcludedMemoryBlocks { get; set; }
            = new List<ExcludedMemoryBlockEntity>();

        /// <summary>
        /// Optional: when the element is absent it falls back to the null default, which
        /// PreservedDataProvider replaces with an empty list.
        /// </summary>
        [YAXSerializableField]
        [YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "ParameterIdentifier")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXComment("Specific parameters whose values should be backed up and restored, even if in Excluded memory blocks.")]
        public List<ParameterIdentifier> PreservedParameters { get; set; } 
            = new List<ParameterIdentifier>();
    }
}
