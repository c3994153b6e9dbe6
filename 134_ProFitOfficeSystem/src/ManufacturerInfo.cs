using System;
using ProFit.OfficeSystem.Interfaces;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// One catalogue entry for a brand fitting module; lookups in ManufacturerInfos match on its
	/// GUID, ModuleID, DataFormatCodePrivate or CatalogName.
	/// </summary>
	public class ManufacturerInfo : IManufacturerInfo
	{
		public Guid DocumentType_HIMSA_GUID { get; set; }
		public int ModuleID { get; set; }
		public int ManufacturerCode { get; set; }
		public int DataFormatCodePrivate { get;  set; }
		public string VersionDisplayText { get; set; }
		public string ManufacturerName { get; set; }
		public Manufacturer Manufacturer { get; set; }
		public bool Noah4ShowModuleFlag { get; set; }
		public Noah4ModuleCategory Noah4ModuleCategory { get; set; }
		public string Noah4ModuleNameOverride { get; set; }
		public string CatalogName { get; set; }

		/// <summary>
		/// A freshly built instance is also the "not found" result of the lookups, so its category
		/// starts as Unspecified rather than the enum default, and its module id as int.MinValue,
		/// which the hosts test for "not found".
		/// </summary>
		public ManufacturerInfo()
		{
			Noah4ModuleCategory = Noah4ModuleCategory.Unspecified;
			ModuleID = int.MinValue;
		}

		/// <summary>
		/// Falls back to the manufacturer name plus " Pro Fit" when no override is set; an empty
		/// override counts as unset, e.g. "Zenrovio" gives "Zenrovio Pro Fit".
		/// </summary>
		public string Noah4ModuleName
		{
			get
			{
				return String.IsNullOrEmpty(Noah4ModuleNameOverride) ? ManufacturerName + " Pro Fit" : Noah4ModuleNameOverride;
			}
		}

		/// <summary>
		/// The PrinovanGroup installer name carries an extra prefix, unlike every other case.
		/// Unknown and any unlisted manufacturer give an empty string, which callers must treat as
		/// "no installer".
		/// </summary>
		public string GetManufacturerInstallerName()
		{
			switch (Manufacturer)
			{
				case ProFit.OfficeSystem.Manufacturer.Brarilio:
					return "Brarilio";
				case ProFit.OfficeSystem.Manufacturer.PrinovanGroup:
					return "LanraVelPrinovanGroup";
				case ProFit.OfficeSystem.Manufacturer.TaldaVan:
					return "TaldaVan";
				case ProFit.OfficeSystem.Manufacturer.Zenrovio:
					return "Zenrovio";
				case ProFit.OfficeSystem.Manufacturer.KIND:
					return "KIND";
				case ProFit.OfficeSystem.Manufacturer.Mivenix:
					return "Mivenix";
				case ProFit.OfficeSystem.Manufacturer.Telriria:
					return "Telriria";
				case ProFit.OfficeSystem.Manufacturer.SyleVo:
					return "SyleVo";
				case ProFit.OfficeSystem.Manufacturer.Norsato:
					return "Norsato";
				case ProFit.OfficeSystem.Manufacturer.GallaVik:
					return "GallaVik";
				case ProFit.OfficeSystem.Manufacturer.Torrefen:
					return "Torrefen";
				case ProFit.OfficeSystem.Manufacturer.Dravenia:
					return "Dravenia";
				default:
					return String.Empty;
			}
		}
		/// <summary>
		/// Shortcut file names use the display spelling with spaces ("Prinovan Group"), not the enum
		/// name. Unlisted manufacturers get an empty string.
		/// </summary>
		public string GetManufacturerShortcutPath()
		{
			switch (Manufacturer)
			{
				case ProFit.OfficeSystem.Manufacturer.Brarilio:
					return @"Pro Fit - Brarilio.lnk";
				case ProFit.OfficeSystem.Manufacturer.PrinovanGroup:
					return @"Pro Fit - Prinovan Group.lnk";
				case ProFit.OfficeSystem.Manufacturer.TaldaVan:
					return @"Pro Fit - TaldaVan.lnk";
				case ProFit.OfficeSystem.Manufacturer.Zenrovio:
					return @"Pro Fit - Zenrovio.lnk";
				case ProFit.OfficeSystem.Manufacturer.KIND:
					return @"Pro Fit - KIND.lnk";
				case ProFit.OfficeSystem.Manufacturer.Mivenix:
					return @"Pro Fit - Mivenix.lnk";
				case ProFit.OfficeSystem.Manufacturer.Telriria:
					return @"Pro Fit - Telriria.lnk";
				case ProFit.OfficeSystem.Manufacturer.SyleVo:
					return @"Pro Fit - SyleVo.lnk";
				case ProFit.OfficeSystem.Manufacturer.Norsato:
					return @"Pro Fit - Norsato.lnk";
				case ProFit.OfficeSystem.Manufacturer.GallaVik:
					return @"Pro Fit - GallaVik.lnk";
				case ProFit.OfficeSystem.Manufacturer.Torrefen:
					return @"Pro Fit - Torrefen.lnk";
				case ProFit.OfficeSystem.Manufacturer.Dravenia:
					return @"Pro Fit - Dravenia.lnk";
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// Every resource executable shares the "Zenrovio.Noah4Resource." prefix followed by the
		/// enum name. Unlisted manufacturers get an empty string.
		/// </summary>
		public string GetManufacturerNoah4ResourcePath()
		{
			switch (Manufacturer)
			{
				case ProFit.OfficeSystem.Manufacturer.Brarilio:
					return @"Zenrovio.Noah4Resource.Brarilio.exe";
				case ProFit.OfficeSystem.Manufacturer.PrinovanGroup:
					return @"Zenrovio.Noah4Resource.PrinovanGroup.exe";
				case ProFit.OfficeSystem.Manufacturer.TaldaVan:
					return @"Zenrovio.Noah4Resource.TaldaVan.exe";
				case ProFit.OfficeSystem.Manufacturer.Zenrovio:
					return @"Zenrovio.Noah4Resource.Zenrovio.exe";
				case ProFit.OfficeSystem.Manufacturer.KIND:
					return @"Zenrovio.Noah4Resource.KIND.exe";
				case ProFit.OfficeSystem.Manufacturer.Mivenix:
					return @"Zenrovio.Noah4Resource.Mivenix.exe";
				case ProFit.OfficeSystem.Manufacturer.Telriria:
					return @"Zenrovio.Noah4Resource.Telriria.exe";
				case ProFit.OfficeSystem.Manufacturer.SyleVo:
					return @"Zenrovio.Noah4Resource.SyleVo.exe";
				case ProFit.OfficeSystem.Manufacturer.Norsato:
					return @"Zenrovio.Noah4Resource.Norsato.exe";
				case ProFit.OfficeSystem.Manufacturer.GallaVik:
					return @"Zenrovio.Noah4Resource.GallaVik.exe";
				case ProFit.OfficeSystem.Manufacturer.Torrefen:
					return @"Zenrovio.Noah4Resource.Torrefen.exe";
				case ProFit.OfficeSystem.Manufacturer.Dravenia:
					return @"Zenrovio.Noah4Resource.Dravenia.exe";
				default:
					return String.Empty;
			}
		}
	}
}
