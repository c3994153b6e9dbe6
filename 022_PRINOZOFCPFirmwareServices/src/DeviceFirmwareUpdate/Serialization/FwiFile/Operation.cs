/*
 * Serializable operation element with action, description and image id attributes. A missing image
 * attribute deserializes to null instead of failing.
 */
using System.Xml.Serialization;

using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	[YAXSerializeAs("operation")]
	public class Operation
	{
		[YAXSerializeAs("action")]
		[YAXAttributeForClass]
		public string Action { get; set; }

		[YAXSerializeAs("description")]
		[YAXAttributeForClass]
		public string Description { get; set; }

		[YAXSerializeAs("image")]
		[YAXAttributeForClass]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		public string ImageId { get; set; }
	}
}
