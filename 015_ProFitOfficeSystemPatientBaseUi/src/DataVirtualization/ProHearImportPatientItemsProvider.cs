/*
 * Serves a fixed in-memory patient list to a virtualized list. The list is copied at construction,
 * so later changes to the caller's list do not alter the pages.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;

public class ProHearImportPatientItemsProvider : IItemsProvider<IPatientBasePatient>
{
    private readonly List<IPatientBasePatient> _patientList;

    public ProHearImportPatientItemsProvider(IList<IPatientBasePatient> patientList) => _patientList = new List<IPatientBasePatient>(patientList);

    public int FetchCount() => _patientList.Count;

    public IList<IPatientBasePatient> FetchRange(int startIndex, int count)
    {
        // Clamps the start into the list and cuts the count at its end: with 10 items, start 12
        // and count 5 become start 9 and count 1. An empty list gives an empty page.
        if (startIndex < 0)
            startIndex = 0;
        if (startIndex > _patientList.Count - 1)
            startIndex = Math.Max(0, _patientList.Count - 1);

        if (startIndex + count > _patientList.Count)
        {
            if (_patientList.Count - startIndex > 0)
                count = _patientList.Count - startIndex;
            else
                count = 0;
        }

        return _patientList.GetRange(startIndex, count);
    }
}
