/*
 * Holds the enrolled patient's cloud data: patient, audiologist and mobile identifiers, whether
 * the patient is connected to the current user, custom presets keyed by string, and a pair of
 * hearing aid data. Refresh, custom preset updates and self-check updates run asynchronously, and
 * the update methods report success as a bool. Two events report changes to enrollment and to the
 * presets.
 */
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Data;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudDataService : IDisposable
    {
        event EventHandler PatientEnrollStatusChanged;
        event EventHandler PatientCustomPresetsChanged;

        string EnrolledPatientAudiologistId { get; }
        string EnrolledPatientId { get; }
        string EnrolledPatientMobileId { get; }

        bool IsPatientConnectedToCurrentUser { get; }

        IDictionary<string, CustomPresetGetInfo> PatientCustomPresets { get; }

        IPair<CloudPatientHearingAidData> PatientHearingAidData { get; }

        Task<bool> UpdateCustomPresetsAsync(IReadOnlyList<CustomPresetUpdateInfo> customMemoryUpdates, bool isLiveDisconnectMode = false);

        Task RefreshPatientDataAsync(string patientId = null);

        Task<bool> UpdateSelfCheckResultsAsync(IReadOnlyList<SelfCheckResultItem> selfCheckResults);

        Task<bool> GetIsGallaVikSSOSupportedAsync();
    }
}
