/*
 * Feeds a virtualized list with preview patients from the temporary database. Rows come from the
 * SqlDatabaseManager in pages, and each is wrapped as a patient object backed by a preview API
 * over the same temporary connection. Counts are read from the result of a small page query.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;

public class CloudImportPatientItemsProvider : IItemsProvider<IPatientBasePatient>
{
    private readonly IPatientBaseAPI _patientBaseApi;
    private readonly SqlDatabaseManager _sqlDbManager;

    public CloudImportPatientItemsProvider(SqlDatabaseManager sqlDbManager)
    {
        // Patients created by GetPreviewData use this API, which reads through the temporary
        // database connection.
        var dataProvider = new SqlPatientBaseDataProvider(sqlDbManager.GetTempDbConnectionString());

        _patientBaseApi = new PatientBasePreviewApi(dataProvider);
        _sqlDbManager = sqlDbManager;
    }

    public int FetchCount() => GetPreviewTotalDataCount();

    public IList<IPatientBasePatient> FetchRange(int startIndex, int count) => GetPreviewData(startIndex, count);

    public IList<IPatientBasePatient> GetPreviewData(int start, int count)
    {
        var searchResult = _sqlDbManager.GetPreviewData(start, count);

        var patientList = new List<IPatientBasePatient>(count);
        // A null result or a null client list yields an empty list instead of an error.
        if (searchResult is not null && searchResult.Clients is not null)
        {
            patientList.AddRange(searchResult.Clients.Select(patient => PatientBasePatient.CreatePatient(_patientBaseApi, patient)));
        }

        return patientList;
    }

    public int GetPreviewTotalDataCount(int start = 0, int count = 1)
    {
        int total = 0;
        // Only ResultCount is used, so the default one-row page keeps the query small; a null
        // result counts as zero.
        var searchResult = _sqlDbManager.GetPreviewData(start, count);
        if (searchResult is not null)
        {
            total = searchResult.ResultCount;
        }

        return total;
    }

    public int GetPreviewLocalDataCount(int start = 0, int count = 1)
    {
        int local = 0;
        var searchResult = _sqlDbManager.GetPreviewData(start, count);
        if (searchResult is not null)
        {
            local = searchResult.LocalCount;
        }

        return local;
    }
}
