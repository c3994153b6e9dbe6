/*
 * Serializable action element of a firmware image file, carrying id and description attributes.
 */
using System.Xml.Serialization;

using YAXLib.Attributes;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	[YAXSerializeAs("action")]
	public class FirmwareImageAction
	{
		[YAXSerializeAs("description")]
		[YAXAttributeForClass]
		public string Description { get; set; }

		[YAXSerializeAs("id")]
		[YAXAttributeForClass]
		public string Id { get; set; }
	}
}
