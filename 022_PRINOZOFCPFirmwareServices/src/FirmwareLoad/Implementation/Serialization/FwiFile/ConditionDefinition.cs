/*
 * Maps one condition element of a firmware image file to an object: a condition holds an id and a
 * description as attributes. Its condition-value children sit directly inside it, with no wrapping
 * element around them.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("condition")]
    public class ConditionDefinition : IFirmwareConditionDefiniton
    {
        [YAXSerializeAs("description"), YAXAttributeForClass]
        public string Description { get; set; }

        [YAXSerializeAs("id"), YAXAttributeForClass]
        public string Id { get; set; }

        /// <summary>
        /// Exposes the concrete list under the interface's element type for callers of the
        /// interface. The attribute keeps this projection out of the XML, so the values are written
        /// only once, through Values.
        /// </summary>
        [YAXDontSerialize]
        IReadOnlyList<IFirmwareConditionValue> IFirmwareConditionDefiniton.Values => Values.SelectToReadOnlyList(v => v);

        // ReSharper disable once CollectionNeverUpdated.Global
        [YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement, EachElementName = "condition-value")]
        public List<ConditionValue> Values { get; set; } = new List<ConditionValue>();

    }
}
