/*
 * Passes control of the PatientBase sync service through to its client library. Status and restart
 * go through PatientBaseSyncServiceHost, while sync and settings reset each go through a new
 * PatientBaseSyncServiceClient. No state is kept between calls.
 */
using System.ServiceProcess;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Status and control of the PatientBase sync service, handed on to the sync service's client
    /// library.
    /// </summary>
    public static class SyncServiceHelper
    {
        public static bool IsServiceAvailable()
        {
            // Only Running counts as available; StartPending, Paused or Stopped all give false.
            return CheckSyncServiceClientStatus() == ServiceControllerStatus.Running;
        }

        public static ServiceControllerStatus CheckSyncServiceClientStatus()
        {
            return PatientBaseSyncServiceHost.Status;
        }

        public static void SyncNow()
        {
            new PatientBaseSyncServiceClient().SyncNow();
        }

        public static void RestartSyncService()
        {
            PatientBaseSyncServiceHost.Restart();
        }

        public static void ResetSyncServiceSettings()
        {
            new PatientBaseSyncServiceClient().ResetSyncSettings();
        }
    }
}
