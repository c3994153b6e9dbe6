using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace ProFit.Framework.Communications.Interfaces
{
	/// <summary>
	/// An interface that represents the minimal data required from a HearingAidController object to start a session when using Remote Programming.
	/// </summary>
	public interface IStartFittingAid
	{
		/// <summary>
		/// The minimal data needed to start a remote programming session, so a full controller is
		/// not required.
		/// </summary>
		IProgrammableDevice ProgrammableDevice { get; }
		IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; }
		FirmwareConfigurationVersion FirmwareConfiguration { get; }
		DeviceAddress DeviceConnectionAddress { get; }
		FirmwareVersion FirmwareVersion { get; }
		IWirelessIdentity WirelessIdentity { get; }
		IWirelessIdentity PairedAidWirelessIdentity { get; }
		string SerialNumber { get; }
		/// <summary>
		/// Settable, unlike the own serial number, so the other side's serial can be filled in
		/// after this aid is created.
		/// </summary>
		string OtherSideSerialNumber { get; set; }
		FittingProgress FittingProgress { get; }
		bool IsBrandedBySuite { get; }
		/// <summary>
		/// Settable so the fitting can record which aids were chosen when it started.
		/// </summary>
		bool InitiallySelectedInFitting { get; set; }
	}
}
