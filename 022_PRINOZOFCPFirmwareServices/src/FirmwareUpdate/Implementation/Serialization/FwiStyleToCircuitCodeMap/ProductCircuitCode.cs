/*
 * Maps one CircuitCode element, whose id attribute fills Id.
 */
using YAXLib;
using YAXLib.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    [YAXSerializeAs("CircuitCode")]
    public class ProductCircuitCode
    {
        [YAXAttributeForClass]
        [YAXSerializeAs("id")]
        public string Id { get; set; }
    }
}
