/*
 * Holds three client counts as plain settable integers, with no logic of its own.
 */
namespace ProFit.OfficeSystem.PatientBase.Data
{
    using ProFit.OfficeSystem.PatientBase.Data.Common;

    public class ClientStatistics : IClientStatistics
    {
        public int TotalClientsCount { get; set; }
        public int TotalActiveClientsCount { get; set; }
        public int ActiveClientsImportedFromPh { get; set; }
    }
}
