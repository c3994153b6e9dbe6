using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.OfficeSystem.Interfaces;
using System.Collections.ObjectModel;


namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Catalogue of live fitting modules and the current ProFit module selection. Lookups use
	/// SingleOrDefault, so GUID, ModuleID and DataFormatCodePrivate must stay unique across
	/// entries, or a lookup throws.
	/// </summary>
	public class ManufacturerInfos : Collection<IManufacturerInfo>, IManufacturerInfos
	{
		private static ManufacturerInfos _instance;
		public static ManufacturerInfos Instance
		{
			// Lazy singleton without locking, as in the dead-module list.
			get { return _instance ?? (_instance = new ManufacturerInfos()); }
		}

		private readonly List<IManufacturerInfo> _additionalManufacturerInfo = new List<IManufacturerInfo>();
		/// <summary>
		/// Static cache of migration answers. Entries are never cleared, so changing
		/// ProFitManufacturerInfo or AdditionalManufacturerInfo afterwards does not alter answers
		/// already cached.
		/// </summary>
		private static readonly Dictionary<int, bool> _isModuleDataSupported = new Dictionary<int, bool>();

		/// <summary>
		/// Protected so the dead-module subclass can reuse the live list.
		/// </summary>
		protected ManufacturerInfos()
		{
			CreateManufacturerInfoCollection();
		}

		private void CreateManufacturerInfoCollection()
		{
			// Must remain at index 0: GetByManufacturerName returns Items[0] when no CatalogName
			// matches.
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.ZenrovioFitting,
				ModuleID = 590092,
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A43, // 6723
				VersionDisplayText = "Zenrovio Fitting",
				ManufacturerName = "Zenrovio",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Zenrovio,
                CatalogName = "Zenrovio",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.TaldaVanFitting,
				ModuleID = 2752811,
				ManufacturerCode = 0x2A, // 42
				DataFormatCodePrivate = 0x1A47, // 6727
				VersionDisplayText = "TaldaVan Fitting",
				ManufacturerName = "TaldaVan",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.TaldaVan,
                CatalogName = "TaldaVan",
				Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.BrarilioFitting,
				ModuleID = 0x9016E, // 590190
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A4B, // 6731
				VersionDisplayText = "Brarilio Fitting",
				ManufacturerName = "Brarilio",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Brarilio,
                CatalogName = "Brarilio",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.PrinovanGroupFitting,
				ModuleID = 10748164,
				ManufacturerCode = 0xA4, // 164
				DataFormatCodePrivate = 0x1A57, // 6743
				VersionDisplayText = "Prinovan Group Fitting",
				ManufacturerName = "Prinovan Group",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.PrinovanGroup,
                CatalogName = "Prinovan Group",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.KINDFitting,
				ModuleID = 590242,
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A60, // 6752
				VersionDisplayText = "KIND Fitting",
				ManufacturerName = "KIND",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.KIND,
                CatalogName = "KIND",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.MivenixFitting,
				ModuleID = 590248,
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A66, // 6758
				VersionDisplayText = "Mivenix Fitting",
				ManufacturerName = "Mivenix",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Mivenix,
                CatalogName = "Mivenix",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.TelririaFitting,
				ModuleID = 590254,
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A6C, // 6764
				VersionDisplayText = "Telriria Fitting",
				ManufacturerName = "Telriria",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Telriria,
				CatalogName = "Telriria",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.SyleVoFitting,
				ModuleID = 590255,
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A6D, // 6765
				VersionDisplayText = "SyleVo Fitting",
				ManufacturerName = "SyleVo",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.SyleVo,
				CatalogName = "SyleVo",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
			Add(new ManufacturerInfo
			{
				DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.NorsatoFitting,
				ModuleID = 590256,
				ManufacturerCode = 0x09, // 9
				DataFormatCodePrivate = 0x1A6E, //6766
				VersionDisplayText = "Norsato Fitting",
				ManufacturerName = "Norsato",
				Manufacturer = ProFit.OfficeSystem.Manufacturer.Norsato,
                CatalogName = "Norsato",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
				Noah4ShowModuleFlag = true
			});
            Add(new ManufacturerInfo
            {
                DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.GallaVikFitting,
                ModuleID = 590257,
                ManufacturerCode = 0x09, // 9
                DataFormatCodePrivate = 0x1A6F, //6767
				VersionDisplayText = "GallaVik Fitting",
                ManufacturerName = "GallaVik",
                Manufacturer = ProFit.OfficeSystem.Manufacturer.GallaVik,
                CatalogName = "GallaVik",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
                Noah4ShowModuleFlag = true
            });
            Add(new ManufacturerInfo
            {
                DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.TorrefenFitting,
                ModuleID = 590258,
                ManufacturerCode = 0x09, // 9
                DataFormatCodePrivate = 0x1A70, //6768
                VersionDisplayText = "Torrefen Fitting",
                ManufacturerName = "Torrefen",
                Manufacturer = ProFit.OfficeSystem.Manufacturer.Torrefen,
                CatalogName = "Torrefen",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
                Noah4ShowModuleFlag = true
            });
            // The CatalogName here differs from ManufacturerName, so name lookups must use
            // "OuïeZen" for this entry.
            Add(new ManufacturerInfo
            {
                DocumentType_HIMSA_GUID = ManufacturerHIMSAGUIDs.DraveniaFitting,
                ModuleID = 590259,
                ManufacturerCode = 0x09, // 9
                DataFormatCodePrivate = 0x1A71, //6769
                VersionDisplayText = "Dravenia Fitting",
                ManufacturerName = "Dravenia",
                Manufacturer = ProFit.OfficeSystem.Manufacturer.Dravenia,
                CatalogName = "OuïeZen",
                Noah4ModuleCategory = Noah4ModuleCategory.Fitting,
                Noah4ShowModuleFlag = true
            });
		}

		public IManufacturerInfo ProFitManufacturerInfo { get; private set; }

		public List<IManufacturerInfo> AdditionalManufacturerInfo
		{
			get { return _additionalManufacturerInfo; }
		}

		/// <summary>
		/// A miss returns a blank ManufacturerInfo, never null; its Manufacturer is the enum
		/// default and its ModuleID is int.MinValue.
		/// </summary>
		public IManufacturerInfo GetByDocumentType_HIMSA_GUID(Guid DocumentType_HIMSA_GUID)
		{
			return Items.SingleOrDefault( mi => mi.DocumentType_HIMSA_GUID == DocumentType_HIMSA_GUID)
                ?? new ManufacturerInfo();
		}

		/// <summary>
		/// A miss returns a blank ManufacturerInfo, never null.
		/// </summary>
		public IManufacturerInfo GetByDataFormatCodePrivate(int DataFormatCodePrivate)
		{
			return Items.SingleOrDefault(mi => mi.DataFormatCodePrivate == DataFormatCodePrivate)
                ?? new ManufacturerInfo();
		}

		/// <summary>
		/// A miss returns a blank ManufacturerInfo, never null.
		/// </summary>
		public IManufacturerInfo GetByModuleID(int ModulueID)
		{
			return Items.SingleOrDefault(mi => mi.ModuleID == ModulueID)
                ?? new ManufacturerInfo();
		}

		/// <summary>
		/// Allows us to get Manufacturer module information even if it's not in the manufacturer info collection
		/// </summary>
		/// <param name="moduleName">Either the enum name or the fields beneath the entity file</param>
		/// <returns></returns>
		public ProFit.OfficeSystem.Interfaces.IManufacturerInfo GetByModuleName(string moduleName)
		{
			// Parsing ignores case. An unknown or null name, or a failed lookup, falls back to
			// module 590092, the Zenrovio fitting entry.
			try
			{
				var moduleID = (ModuleIDEnum) Enum.Parse(typeof (ModuleIDEnum), moduleName, true);
				return GetByModuleID((Int32) moduleID);
			}
			catch (Exception)
			{
				return GetByModuleID((Int32) ModuleIDEnum.ZenrovioFitting);
			}
		}

		/// <summary>
		/// Matches CatalogName exactly and is case-sensitive; a miss returns the first entry rather
		/// than null.
		/// </summary>
		public IManufacturerInfo GetByManufacturerName(string manufacturerName)
		{
			return Items.FirstOrDefault(mi => mi.CatalogName == manufacturerName) ?? Items[0];
		}

		/// <summary>
		/// Sets the module that decides which data counts as supported in migration. Set it before
		/// the first IsModuleDataSupported call, because earlier answers are cached.
		/// </summary>
		public void SetProFitManufacturerInfoByModuleName(string moduleName)
		{
			ProFitManufacturerInfo = GetByModuleName(moduleName);
		}

		public void SetProFitManufacturerInfoByModuleID(int moduleID)
		{
			ProFitManufacturerInfo = GetByModuleID(moduleID);
		}

		public void SetProFitManufacturerInfoByManufacturerGUID(Guid manufacturerGUID)
		{
			ProFitManufacturerInfo = GetByDocumentType_HIMSA_GUID(manufacturerGUID);
		}

		/// <summary>
		/// An unknown name adds the first catalogue entry, because of the fallback in
		/// GetByManufacturerName.
		/// </summary>
		public void AddAdditionalManufacturerInfoForFilteringSessions(string manufacturerName)
		{
			AdditionalManufacturerInfo.Add(GetByManufacturerName(manufacturerName));
		}

        /// <summary>
        /// This method is to check what module data or session data we should import while migrating data.
        /// When we migrate, we _must_ know how to determine the manufacturer for a module.  We must know
        /// how to determine that to determine whether we should migrate the data.
        /// </summary>
        /// <param name="moduleID">Passed from migration</param>
        /// <returns>True if the module is known and its data should be migrated, false if the module
        /// is unknown or belongs to a manufacturer we don't support.</returns>
        public static bool IsModuleDataSupported(int moduleID)
        {
            // Cached answers win, even if the selection has changed since they were stored.
            bool supported;
            if (_isModuleDataSupported.TryGetValue(moduleID, out supported))
            {
                return supported;
            }
            // the current module's info since everything can fall under this one
            var moduleMfgInfo = Instance.FirstOrDefault(m => m.ModuleID == moduleID);
            var mfgInfoFound = moduleMfgInfo != null;
            
            // Only consulted when the live list has no match; any module found here is accepted.
            if (!mfgInfoFound && AllEvenDeadManufacturerInfos.Instance.Any(m => m.ModuleID == moduleID))
            {
                // We know of this module, but let's not consider it configuration-able.
                return _isModuleDataSupported[moduleID] = true;
            }
            if (!mfgInfoFound)
            {
                // In this case, we don't know of this module.
                // The migration tool will ask the user for help.
                return _isModuleDataSupported[moduleID] = false;
            }
            // Assumes ProFitManufacturerInfo has been set; if it is still null this line throws.
            return _isModuleDataSupported[moduleID] = moduleMfgInfo.Manufacturer == Instance.ProFitManufacturerInfo.Manufacturer
                || Instance.AdditionalManufacturerInfo.Any(m => moduleMfgInfo.Manufacturer == m.Manufacturer); // is this additional manufacturer supported?
        }
        /// <summary>
        /// Determine whether the module ID is for Inspire or not.
        /// </summary>
        /// <param name="moduleId">Module ID, which may be Inspire (bit 0x100 unset) or not (bit 0x100 set)</param>
        /// <returns>True if this is an Inspire module ID, false otherwise.</returns>
        public static bool IsInspireModuleId(int moduleId)
        {
            // A worked example: 590092 & 0x100 = 0x100, which is non-zero, so it is not Inspire.
            int InspireMask = 0x100;

            // As of this writing, Inspire is the only module ID that has that bit unset.
            return (moduleId & InspireMask) == 0;
        }
	}
}
