using System.IO;
using System.Xml;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.OfficeSystem;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	public class UserPreferenceServices : IUserPreferenceServices
	{
		#region Properties /////////////////////////////////////////////
		public string Manufacturer
		{
			get
			{
				return PFSVersionManager.Instance.Manufacturer;
			}
		}

		public string DefaultPreferencesFilesRootDirectory
		{
			get
			{
				// Per-manufacturer default preference files live under "Manufacturers" in the
				// configuration path.
				return Path.Combine(AppPathManager.ConfigPath, "Manufacturers");
			}
		}
		#endregion

		#region Methods ////////////////////////////////////////////////

		/// <summary>
		/// Ask only the Office System for the Xml.
		/// </summary>
		/// <returns>XmlDocument containing the Xml</returns>
		public XmlDocument LoadFromOfficeSystem()
		{
			// With no office system or no current user, an empty document is returned rather than
			// null, so callers can always parse the result.
			if (OfficeSystemManager.CurrentRoot == null)
			{
				//	If the Office Application doesn't supply an Office System, return
				//	an empty Xml document.
				return new XmlDocument();
			}

			if (OfficeSystemManager.CurrentRoot.CurrentUser == null)
			{
				//	Similarly, if the Office Application supplies an Office System,
				// 	but doesn't define a user and access method for it, return
				//	an empty Xml document.
				return new XmlDocument();
			}

			//	The Office System is defined and ready-to-use: input/output
			//	calls to that interface.
			return OfficeSystemManager.CurrentRoot.CurrentUser.PreferencesXml;
		}

		public void SaveToOfficeSystem(XmlDocument preferencesXml)
		{
			// Without an office system or a current user the save is dropped silently and nothing
			// is written.
			if (OfficeSystemManager.CurrentRoot != null)
			{
				IOfficeSystemUser u = OfficeSystemManager.CurrentRoot.CurrentUser;
				if (u != null)
				{
					// The XML is assigned before Update, which writes the user record with the new
					// preferences.
					u.PreferencesXml = preferencesXml;
					u.Update();
				}
			}
		}

		#endregion
	}
}
