using System;

namespace ProFit.OfficeSystem.Interfaces
{
	/// <summary>
	/// A fitting module known to the office system: its identity there and how it is registered.
	/// </summary>
	public interface IManufacturerInfo
	{
		Guid DocumentType_HIMSA_GUID { get; }
		int ModuleID { get; }
		int ManufacturerCode { get; }
		int DataFormatCodePrivate { get; }
		string VersionDisplayText { get; }
		string ManufacturerName { get; }
		Manufacturer Manufacturer { get; }
		bool Noah4ShowModuleFlag { get; }
		Noah4ModuleCategory Noah4ModuleCategory { get; }
		string Noah4ModuleNameOverride { get; }
		string Noah4ModuleName { get; }
		string CatalogName { get; }

		string GetManufacturerInstallerName();
		string GetManufacturerShortcutPath();
		string GetManufacturerNoah4ResourcePath();
	}
}
