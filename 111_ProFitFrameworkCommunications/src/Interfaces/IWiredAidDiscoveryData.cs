namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// The interface for getting all the information that is collected while discovering a wired hearing aid
/// </summary>
public interface IWiredAidDiscoveryData : IAidDiscoveryData
{
	#region Properties

	/// <summary>
	/// Gets the hearing aid lock code.
	/// </summary>
	string HearingAidLockCode { get; }

	#endregion

	#region Methods

	/// <summary>
	/// Writes to our analytics if we were able to find this protocol
	/// </summary>
	/// <param name="discoveryType"></param>
	void LogDiscovery(DiscoveryData.DiscoveredAidInfoLogger.AidDiscoveryType discoveryType);

	#endregion

	/// <summary>
	/// Null means no cable check result is known yet; true or false is the result once one exists.
	/// </summary>
	bool? IsBadCableDetected { get; set; }
	/// <summary>
	/// Pediatric group read during wired discovery.
	/// </summary>
	int PediatricGroup { get; }
}
