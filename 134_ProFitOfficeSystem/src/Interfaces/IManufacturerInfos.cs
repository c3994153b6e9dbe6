/*
 * Declares a list of manufacturer infos that can be searched by HIMSA document-type GUID, private
 * data-format code, module id, module name or manufacturer name. One entry is chosen as
 * ProFitManufacturerInfo by name, id or manufacturer GUID, and extra entries are kept for
 * filtering sessions.
 */
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.Interfaces
{
	/// <summary>
	/// The catalogue of fitting modules and the one this program runs as.
	/// </summary>
	public interface IManufacturerInfos : IList<IManufacturerInfo>
	{
		IManufacturerInfo ProFitManufacturerInfo { get; }
		List<IManufacturerInfo> AdditionalManufacturerInfo { get; }

		IManufacturerInfo GetByDocumentType_HIMSA_GUID(Guid DocumentType_HIMSA_GUID);
		IManufacturerInfo GetByDataFormatCodePrivate(int DataFormatCodePrivate);
		IManufacturerInfo GetByModuleID(int ModulueID);
		IManufacturerInfo GetByModuleName(string moduleName);
		IManufacturerInfo GetByManufacturerName(string manufacturerName);
		void SetProFitManufacturerInfoByModuleName(string moduleName);
		void SetProFitManufacturerInfoByModuleID(int moduleID);
		void SetProFitManufacturerInfoByManufacturerGUID(Guid manufacturerGUID);
		void AddAdditionalManufacturerInfoForFilteringSessions(string manufacturerName);
	}
}
