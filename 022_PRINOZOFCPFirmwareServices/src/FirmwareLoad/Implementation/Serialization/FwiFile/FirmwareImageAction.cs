/*
 * Maps an action element, with id and description attributes, from a firmware image file.
 */
using YAXLib;
using YAXLib.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("action")]
    public class FirmwareImageAction
    {
        [YAXSerializeAs("description"), YAXAttributeForClass]
        public string Description { get; set; }

        [YAXSerializeAs("id"), YAXAttributeForClass]
        public string Id { get; set; }
    }
}
