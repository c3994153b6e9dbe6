/*
 * A preference text stored per module id and per user id, with its own record id.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbFittingPreference
    {
        Guid Id { get; set; }

        string ModuleId { get; set; }

        Guid UserId { get; set; }

        string PreferenceData { get; set; }
    }
}
