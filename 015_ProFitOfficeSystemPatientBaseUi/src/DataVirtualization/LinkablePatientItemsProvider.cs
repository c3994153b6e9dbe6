using ProFit.OfficeSystem.PatientBase.Common;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;

internal class LinkablePatientItemsProvider : IItemsProvider<IPatientBasePatient>
{
    private readonly IPatientBaseAPI _patientBaseApi;
    private readonly IPatientBasePatient _parentPatient;

    private string SearchText { get; set; }

    public LinkablePatientItemsProvider(IPatientBaseAPI patientBaseAPI, string searchText, IPatientBasePatient parentPatient)
    {
        _patientBaseApi = patientBaseAPI;
        SearchText = searchText;
        _parentPatient = parentPatient;
    }

    public int FetchCount()
    {
        // Requests a single row because only the total out value is used; the page itself is
        // discarded.
        var searchedLocalPatients = _patientBaseApi.GetSearchPatientDataForRange(string.IsNullOrEmpty(SearchText) ? "" : SearchText, 0, 1, out int totalSearchedPatients);
        return totalSearchedPatients;
    }

    /// <summary>
    /// In order to provide a correct count of FetchCount() we cannot discriminate the results in case
    /// the patient is 'linked back' as the user wants to observe the same number of results as a regular search
    /// Therefore, this method provides the actual linkable child count
    /// </summary>
    public int GetLinkableCount()
    {
        // Loads up to 100000 rows in one call, so the count covers at most that many search
        // results.
        var searchedLocalPatients = _patientBaseApi.GetSearchPatientDataForRange(string.IsNullOrEmpty(SearchText) ? "" : SearchText, 0, 100000, out int _);

        int linkableCount = 0;
        foreach (var p in searchedLocalPatients)
        {
            // A patient counts as linkable only when it has no children, no parent and is not the
            // parent patient itself; null entries are skipped.
            if (p is not null && !p.HasChildren && !p.HasParent && p.ID != _parentPatient.ID)
            {
                linkableCount++;
            }
        }

        return linkableCount;
    }

    public IList<IPatientBasePatient> FetchRange(int startIndex, int count)
    {
        // A null search text is passed as an empty string, matching the count query so pages and
        // total stay consistent.
        var searchedLocalPatients = _patientBaseApi.GetSearchPatientDataForRange(string.IsNullOrEmpty(SearchText) ? "" : SearchText, startIndex, count, out int _);

        return searchedLocalPatients.ToList();
    }
}
