/*
 * Pages through the recently used patients for a virtualized list and marks the one to highlight.
 * That is the client GUID given at construction, or the API's current patient when the GUID is
 * empty.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;

internal class RecentPatientItemsProvider : IItemsProvider<IPatientBasePatient>
{
    private readonly IPatientBaseAPI _patientBaseAPI;
    private Guid _selectedClientGuid;

    public RecentPatientItemsProvider(IPatientBaseAPI patientBaseAPI, Guid selectGuid)
    {
        _patientBaseAPI = patientBaseAPI;
        _selectedClientGuid = selectGuid;
    }

    public int FetchCount()
    {
        // The fetched rows are discarded; the call runs only to read the total through its out
        // parameter.
        _patientBaseAPI.GetRecentPatientDataForRange(0, 1000, out var totalRecentPatients);
        return totalRecentPatients;
    }

    public IList<IPatientBasePatient> FetchRange(int startIndex, int count)
    {
        var recentPatients = _patientBaseAPI.GetRecentPatientDataForRange(startIndex, count, out var _);

        var reVal = new List<IPatientBasePatient>();
        foreach (var recentPatient in recentPatients)
        {
            // Flags are only ever set to true here, never cleared, so a patient already marked
            // keeps its mark.
            if (_selectedClientGuid == Guid.Empty)
            {
                if (_patientBaseAPI.CurrentPatient is not null &&
                    recentPatient.ID == _patientBaseAPI.CurrentPatient.ID)
                {
                    recentPatient.IsSelected = true;
                }
            }
            else if (recentPatient.ID == _selectedClientGuid)
            {
                recentPatient.IsSelected = true;
            }

            reVal.Add(recentPatient);
        }

        return reVal;
    }
}
