/*
 * Builds a second, separate singleton catalogue. It holds every entry of the base
 * ManufacturerInfos list plus four more whose Manufacturer is Unknown, so module IDs that are no
 * longer in the main list can still be recognised. The base constructor fills the collection
 * first, and then the private constructor appends the extra entries. IsModuleDataSupported
 * consults this catalogue only after a module ID is missing from ManufacturerInfos.Instance, and
 * in that case reports it as supported.
 */
using System;

namespace ProFit.OfficeSystem
{
	public class AllEvenDeadManufacturerInfos : ManufacturerInfos
	{
		private static AllEvenDeadManufacturerInfos _instance;
		public static AllEvenDeadManufacturerInfos Instance
		{
			// The instance is created on first read. It and ManufacturerInfos.Instance are
			// distinct objects, each with its own ProFitManufacturerInfo.
			get { return _instance ?? (_instance = new AllEvenDeadManufacturerInfos()); }
		}

		private AllEvenDeadManufacturerInfos()
		{
			AddDeadManufacturersToManufacturerInfoCollection();
		}

		private void AddDeadManufacturersToManufacturerInfoCollection()
		{
			// The GetBy lookups use SingleOrDefault, so each added entry's ModuleID, GUID and
			// DataFormatCodePrivate must stay unique across both lists, or a lookup throws.
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = new Guid("{7E0CEB4F-D332-4B15-94CF-582681499653}"),
				ModuleID = 590252,
				ManufacturerCode = 9,
				DataFormatCodePrivate = 0x1A6A, // 6762
				VersionDisplayText = "Zenrovio Remote Programming Other",
				ManufacturerName = "Zenrovio",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Unknown,
				Noah4ModuleCategory = Noah4ModuleCategory.Other,
				Noah4ShowModuleFlag = false,
				Noah4ModuleNameOverride = "NGHearing Care Dashboard"
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = new Guid("{9557369C-D197-4721-92B5-A2D2BECC9712}"),
				ModuleID = 10748161,
				ManufacturerCode = 0xA4, // 164
				DataFormatCodePrivate = 0x1A55, // 6741
				VersionDisplayText = "LanraVel General Fitting",
				ManufacturerName = "LanraVel General",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Unknown,
				Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = new Guid("{ED265FC1-C18F-4d26-9CF4-A1D74E4B9F51}"),
				ModuleID = 2949440, 
				ManufacturerCode = 0x2D, // 45
				DataFormatCodePrivate = 0x1A4D, // 6733
				VersionDisplayText = "SyleDor Fitting",
				ManufacturerName = "SyleDor",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Unknown,
				Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = new Guid("{A9BE7E64-8592-4117-B462-1AACFEA67AD7}"),
				ModuleID = 0x901AD, // 590253
				ManufacturerCode = 9,
				DataFormatCodePrivate = 0x1A6B, // 6763
				VersionDisplayText = "Torlavia Fitting",
				ManufacturerName = "Torlavia",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Unknown,
				Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
		}
	}
}
