using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Start-menu shortcut file names, one per partner brand; each ends in .lnk and shares the "Pro
	/// Fit - " prefix.
	/// </summary>
	public struct ManufacturerShortcutFilename
	{
		public const string Brarilio = "Pro Fit - Brarilio.lnk";
		public const string PrinovanGroup = "Pro Fit - Prinovan Group.lnk";
		public const string TaldaVan = "Pro Fit - TaldaVan.lnk";
		public const string Zenrovio = "Pro Fit - Zenrovio.lnk";
		public const string KIND = "Pro Fit - KIND.lnk";
		public const string Mivenix = "Pro Fit - Mivenix.lnk";
		public const string Telriria = "Pro Fit - Telriria.lnk";
		public const string SyleVo = "Pro Fit - SyleVo.lnk";
		public const string Norsato = "Pro Fit - Norsato.lnk";
		public const string GallaVik = "Pro Fit - GallaVik.lnk";
		public const string Torrefen = "Pro Fit - Torrefen.lnk";
		public const string Dravenia = "Pro Fit - Dravenia.lnk";
	}

	/// <summary>
	/// Display labels; WelveVan has a label here but no shortcut file name.
	/// </summary>
	public struct ManufacturerVersionDisplayText
	{
		public const string ZenrovioFitting = "Zenrovio Fitting";
		public const string TaldaVanFitting = "TaldaVan Fitting";
		public const string BrarilioFitting = "Brarilio Fitting";
		public const string PrinovanGroupFitting = "Prinovan Group Fitting";
		public const string KINDFitting = "KIND Fitting";
		public const string WelveVanFitting = "WelveVan Fitting";
		public const string MivenixFitting = "Mivenix Fitting";
		public const string TelririaFitting = "Telriria Fitting";
		public const string SyleVoFitting = "SyleVo Fitting";
		public const string NorsatoFitting = "Norsato Fitting";
		public const string GallaVikFitting = "GallaVik Fitting";
		public const string TorrefenFitting = "Torrefen Fitting";
		public const string DraveniaFitting = "Dravenia Fitting";
	}

	public delegate void OfficeSystemClosingEventHandler(object sender);

	/// <summary>
	/// Values are fixed numeric identifiers, not a sequence, so new members need explicit values
	/// and existing ones must not be renumbered.
	/// </summary>
	public enum ModuleIDEnum
	{
		/// <summary>
		/// int.MinValue marks an unknown module, so the default 0 is not a defined member.
		/// </summary>
		Unknown = int.MinValue,
		ZenrovioFitting = 590092,
		TaldaVanFitting = 2752811,
		PrinovanGroupFitting = 10748164,
		/// <summary>
		/// Differs from PrinovanGroupFitting by only 3, so take care not to swap the two.
		/// </summary>
		AudioSyncGeneralFitting = 10748161,
		ZenrovioCloudOther = 590252,
		KINDFitting = 590242,
		MivenixFitting = 590248,
		BrarilioFitting = 590190,
		TeleHearQA = 589873,
		TeleHearProduction = 590348,
		TelririaFitting = 590254,
		SyleVoFitting = 590255,
		NorsatoFitting = 590256,
		SyleDorFitting = 2949440,
		GallaVikFitting = 590257,
		TorrefenFitting = 590258,
		DraveniaFitting = 590259,
		TorlaviaFitting = 590253,

		// 024/037/078 (the hosts' start): the unknown module under the name the link check uses; the hosts' default
		// modules read as the module the other lookups fall back to (590092), the cloud module as ZenrovioCloudOther;
		// NotNoahEnabled is the number-parse failure.
		MinValue = Unknown,
		FastMoveStandAlone = ZenrovioFitting,
		OtiHigherFreqFitting = ZenrovioFitting,
		ZenrovioCloudStandAlone = ZenrovioCloudOther,
		NotNoahEnabled = 10748165,
	}
}
