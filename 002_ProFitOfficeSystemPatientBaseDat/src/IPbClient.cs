/*
 * A client record read for import, with machine ids, merge state, flags for source fields that
 * were null, and the latest action date. The ProHear32 provider sets that date in
 * GetActionsForClient.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbClient: IPbDataItem, IClient
    {
        bool MergedWithParent { get; set; }

        Guid MachineId { get; set; }

        Guid OriginalMachineId { get; set; }

        bool MergedWithParentWasNull { get; set; }

        bool UnlinkedWasNull { get; set; }

        bool BirthdateWasNull { get; set; }

        DateTime MostRecentActionDate { get; set; }
    }
}
