/*
 * Plain data holder for one fitting preference row: its ID, module, user and preference text.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public class PbFittingPreference : IPbFittingPreference
    {
        public Guid Id { get; set; }
        public string ModuleId { get; set; }
        public Guid UserId { get; set; }
        public string PreferenceData { get; set; }
    }
}
