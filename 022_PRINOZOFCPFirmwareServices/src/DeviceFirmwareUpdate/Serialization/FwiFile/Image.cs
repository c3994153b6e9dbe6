/*
 * Serializable image element identified by an id attribute. Its image-segment elements sit
 * directly under the image element, with no containing element, and fill ImageSegments.
 */
using System.Xml.Serialization;

using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	[YAXSerializeAs("image")]
	public class Image
	{
		[YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement, EachElementName = "image-segment")]
		public ImageSegment[] ImageSegments { get; set; }

		[YAXSerializeAs("id")]
		[YAXAttributeForClass]
		public string Id { get; set; }
	}
}
