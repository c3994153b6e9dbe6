using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	/// <summary>
	/// Lets actions reach the logged-in user and clear caches after a save or delete changes stored
	/// records.
	/// </summary>
	internal interface INoah4ZendavexApi
	{
		/// <summary>
		/// Selects how legacy UTC-format stamps are converted when records are read.
		/// </summary>
		public bool IsNoahES { get; }

		// Exposed for actions and other classes that need a handle on the logged in user
		public IUser CurrentUser { get; }
        
		// Exposed for actions and other classes that use the Noah4 API to clear caches since
		// certain operations can change actions for the event model being cached
		public void ClearPatientCache(bool patientChanged);
		public void ClearSessionCache();
	}
}
