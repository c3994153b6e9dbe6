/*
 * Returned by IConnectToCloud.ValidateMachineKey: a key verdict plus a database version mismatch
 * flag.
 */
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public class KeyValidationResult
    {
        public KeyValidation KeyValidation { get; set; }
        public bool DatabaseVersionMismatch { get; set; }
    }
}
