/*
 * Contract for a provider that names a manufacturer, gives a default preferences root directory,
 * and saves or loads preferences as XML.
 */
using System.Xml;

using ProFit.Framework.Configuration;

namespace ProFit.Framework.Preferences.UserPreferences
{
	public interface IUserPreferenceServices
	{
        string Manufacturer { get; }

		string DefaultPreferencesFilesRootDirectory { get; }
		
        void SaveToOfficeSystem(XmlDocument preferencesXml);
        XmlDocument LoadFromOfficeSystem();
	}
}
