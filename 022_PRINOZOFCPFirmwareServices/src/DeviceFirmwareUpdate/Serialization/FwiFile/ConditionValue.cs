/*
 * Serializable condition-value element with id and description attributes. Ordering delegates to
 * the shared ConditionValueComparer, so values compare by Id, ordinally.
 */
using System.Xml.Serialization;

using YAXLib.Attributes;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	[YAXSerializeAs("condition-value")]
	public class ConditionValue : IFirmwareConditionValue
	{
		[YAXSerializeAs("description")]
		[YAXAttributeForClass]
		public string Description { get; set; }

		[YAXSerializeAs("id")]
		[YAXAttributeForClass]
		public string Id { get; set; }

		public int CompareTo(IFirmwareConditionValue other)
		{
			return ConditionValueComparer.Common.Compare(this, other);
		}

		/// <summary>
		/// Objects that are not condition values are treated as null and sort before this one.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo(obj as IFirmwareConditionValue);
		}
	}
}
