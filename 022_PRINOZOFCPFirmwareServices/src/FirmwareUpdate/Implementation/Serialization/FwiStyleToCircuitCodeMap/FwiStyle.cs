/*
 * Maps one FwiStyle XML element, which must carry an id attribute, to its list of CircuitCode
 * child elements.
 */
using System.Collections.Generic;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    [YAXSerializeAs(nameof(FwiStyle))]
    public class FwiStyle
    {
        /// <summary>
        /// A missing id attribute is reported as an error during deserialization.
        /// </summary>
        [YAXAttributeForClass]
        [YAXSerializeAs("id")]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        public string Id { get; set; }

        /// <summary>
        /// CircuitCode elements sit directly under FwiStyle, with no wrapping collection element.
        /// </summary>
        [YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement, EachElementName = "CircuitCode")]
        public List<ProductCircuitCode> ProductCircuitCodes { get; set; } = new List<ProductCircuitCode>();
    }
}
