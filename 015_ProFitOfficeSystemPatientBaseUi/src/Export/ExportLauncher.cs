/*
 * Produces the client export as an Excel document held in memory. It loads the export rows from
 * the SQL data provider and pairs each exported field name with its translated column heading. It
 * then hands both to CreateExcelFile together with a fresh MemoryStream. Errors are logged and
 * rethrown, so a caller gets either the filled stream or an exception.
 */
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System;
using System.IO;

namespace ProFit.OfficeSystem.PatientBase.Ui.Export
{
    public class ExportLauncher
    {
        /// <summary>
        /// Returns a new stream that the caller owns and should dispose. A failure while loading
        /// the rows or writing the document propagates after it is logged.
        /// </summary>
        public static MemoryStream ExportClientsToStream()
        {
            var excelStream = new MemoryStream();
            try
            {
                // A new data provider is created on each call, so every export reads the current
                // data.
                var clients = new SqlPatientBaseDataProvider().GetClientsForExport();
                // Keys are field names of the client export rows and values are the headings shown
                // in the sheet. Dictionary.Add throws on a repeated key, so each field may be
                // listed only once.
                Dictionary<string, string> dictClient = new Dictionary<string, string>();
                dictClient.Add("FirstName", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_FirstName));
                dictClient.Add("LastName", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_LastName));
                dictClient.Add("HomePhone", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_HomePhone));
                dictClient.Add("MobilePhone", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_MobilePhone));
                dictClient.Add("WorkPhone", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_WorkPhone));
                dictClient.Add("Gender", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_Gender));
                dictClient.Add("BirthDate", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_BirthDate));
                dictClient.Add("SocialSecurityNumber", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_SocialSecurityNumber));
                dictClient.Add("Occupation", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_Occupation));
                dictClient.Add("AddressLine1", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_AddressLine1));
                dictClient.Add("AddressLine2", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_AddressLine2));
                dictClient.Add("City", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_City));
                dictClient.Add("State", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_State));
                dictClient.Add("PostalCode", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_PostalCode));
                dictClient.Add("Country", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_Country));
                dictClient.Add("EmailAddress", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_EmailAddress));
                dictClient.Add("Comments", PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ClientDetails_Comments));
                // Writes the rows into excelStream, using dictClient to label the columns.
                CreateExcelFile.CreateExcelDocument(clients, excelStream, dictClient);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, at debug level. The bare throw keeps the
                // original stack trace for the caller.
                BasicLogManager.GetLogger(typeof(ExportLauncher)).Debug(string.Format(CultureInfo.InvariantCulture, "PB ExportLauncher.ExportClientsToStream() - Error message = {0}", ex.Message), null);
                throw;
            }
            return excelStream;
        }
    }
}
