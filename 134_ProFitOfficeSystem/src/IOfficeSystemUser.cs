using System.Xml;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The user logged on to the office system, with the preferences it keeps for them.
	/// </summary>
	public interface IOfficeSystemUser : IOfficeSystemBaseItem
	{
		XmlDocument PreferencesXml { get; set; }
		void Update();
	}
}
