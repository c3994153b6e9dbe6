using ProFit.Framework.Components.Xml;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// An item whose data is an XML-serializable object.
	/// </summary>
	public interface IOfficeSystemXmlItem : IOfficeSystemItem
	{
		IXmlTextSerializable Data { get; set; }
		bool IsLegacy { get; }
		string LegacyUserDescription { get; }
		string LegacyProductName { get; }
	}
}
