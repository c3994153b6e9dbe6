/*
 * An action record read for import, with machine and client ids, a flag for a null extended data
 * format, and the source client id.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbActionData : IPbDataItem, IActionData
    {
        Guid MachineId { get; set; }

        Guid OriginalClientId { get; set; }

        bool DataTypeFormatExtWasNull { get; set; }

        String SourceClientId { get; set; }
    }
}
