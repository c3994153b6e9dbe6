/*
 * Maps an operation element: an action and a description, plus an optional image attribute that
 * names an image by id.
 */
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("operation")]
    public class Operation
    {
        [YAXSerializeAs("action"), YAXAttributeForClass]
        public string Action { get; set; }
        [YAXSerializeAs("description"), YAXAttributeForClass]
        public string Description { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXSerializeAs("image"), YAXAttributeForClass]
        public string ImageId { get; set; }
    }
}
