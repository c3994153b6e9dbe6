using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Checks to see if the saved session hearing aid is compatible with the
/// currently connected side for a swap fit or session connect.
/// </summary>
public interface ISessionCompatibilityChecker
{
	/// <summary>
	/// Compares the saved session's compatibility data with the connected side for connecting to a
	/// session.
	/// </summary>
	bool IsSessionConnectCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData);

	/// <summary>
	/// By default a session-connect compatible aid also counts as swap fit compatible; pass false
	/// to test swap fit rules alone.
	/// </summary>
	bool IsSwapFitCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData, bool includeSessionConnectCompatible = true);
}
