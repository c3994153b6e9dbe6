/*
 * Pages through the patients that match a fixed search text for a virtualized list. It marks as
 * selected the patient with the GUID given at construction, or the API's current patient when that
 * GUID is empty.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;

internal class SearchablePatientItemsProvider : IItemsProvider<IPatientBasePatient>
{
    private readonly IPatientBaseAPI _patientBaseApi;
    private readonly Guid _selectedClientGuid;

    private string SearchText { get; }

    public SearchablePatientItemsProvider(IPatientBaseAPI patientBaseApi, string searchText, Guid selectGuid)
    {
        _patientBaseApi = patientBaseApi;
        // A null search text is stored as empty, so every later API call receives a non-null
        // string.
        SearchText = searchText ?? string.Empty;
        _selectedClientGuid = selectGuid;
    }

    public int FetchCount()
    {
        // Asks for a one-row page only to read the total match count from the out parameter.
        var searchedLocalPatients = _patientBaseApi.GetSearchPatientDataForRange(SearchText, 0, 1, out var totalSearchedPatients);
        return totalSearchedPatients;
    }

    public IList<IPatientBasePatient> FetchRange(int startIndex, int count)
    {
        var searchedLocalPatients = _patientBaseApi.GetSearchPatientDataForRange(SearchText, startIndex, count, out var _);

        var reVal = new List<IPatientBasePatient>();
        foreach (var searchedPatient in searchedLocalPatients)
        {
            // With an empty GUID and current patient P, only P's row is flagged, and only if it
            // falls inside the requested page.
            if (_selectedClientGuid == Guid.Empty)
            {
                if (_patientBaseApi.CurrentPatient is not null &&
                    searchedPatient.ID == _patientBaseApi.CurrentPatient.ID)
                {
                    searchedPatient.IsSelected = true;
                }
            }
            else if (searchedPatient.ID == _selectedClientGuid)
            {
                searchedPatient.IsSelected = true;
            }

            reVal.Add(searchedPatient);
        }

        return reVal;
    }
}
