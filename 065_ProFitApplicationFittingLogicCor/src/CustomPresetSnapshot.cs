/*
 * Keeps the custom preset snapshots for one hearing-aid side. It tracks which snapshot is loaded
 * into the aid and which ones were edited locally. ReadCustomPresetSnapshots fills the cloud
 * dictionary from the data service, upgrading each preset through the task runner once BindToAid
 * has supplied firmware and a runner. MarkSelectedCustomPresetAsUpdated serializes the aid's
 * mobile presets into the edited dictionary. CustomPresetSnapshots merges both, with edited
 * entries winning. Load, Unload and GetUpdatedCustomPresetSnapshots throw until BindToAid has set
 * the controller, and the "EmptyCustomPreset" identifier marks that nothing is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Protocols;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// An identifier, a name and the digital instrument values for one side, plus flags for edge
    /// mode and for whether any values were present.
    /// </summary>
    public class CustomPresetSnapshot
    {
        public string Identifier { get; }

        public string Name { get; }

        public DigitalInstrumentValues InstrumentValues { get; }

        public bool IsEdgeModeSnapshot { get; }

        public bool IsCustomMemoryValid { get; }

        /// <summary>
        /// Used for locally captured edits. These always carry values, so they are always marked
        /// valid.
        /// </summary>
        public CustomPresetSnapshot(string identifier, string name, DigitalInstrumentValues instrumentValues, bool isEdgeModeSnapshot)
        {
            Identifier = identifier;
            Name = name;
            InstrumentValues = instrumentValues;
            IsEdgeModeSnapshot = isEdgeModeSnapshot;
            IsCustomMemoryValid = true;
        }

        public CustomPresetSnapshot(CustomPresetGetInfo customPresetInfo, FittingSide side)
        {
            Identifier = customPresetInfo.Identifier;
            Name = customPresetInfo.Name;
            // Only a Left side reads the left values. Every other side, Right included, reads the
            // right values.
            if (side == FittingSide.Left) // BTE dual mode left side. We can take left information directly
            {
                InstrumentValues = customPresetInfo.LeftDigitalInstrumentValues;
            }
            else // CROS dual mode right. Or any other binaural type loaded from dataset always uses right information.
            {
                InstrumentValues = customPresetInfo.RightDigitalInstrumentValues;
            }

            // Edge mode is a case-insensitive match of Type against "edgeMode". A null Type gives
            // false.
            IsEdgeModeSnapshot = customPresetInfo.Type?.Equals("edgeMode", StringComparison.OrdinalIgnoreCase) ?? false;
            // A snapshot whose chosen side has no values is kept but marked invalid, and
            // LoadCustomPreset skips it because its values are null.
            IsCustomMemoryValid = InstrumentValues != null;
        }
    }

    public class FittingInstrumentCloudInformation : ICustomPresetLoadManager, IDisposable
    {
        /// <summary>
        /// Sentinel identifier meaning no custom preset is loaded. It is compared by string value.
        /// </summary>
        public const string InvalidCustomPresetSnapshotIdentifier = "EmptyCustomPreset";

        private readonly ICloudDataService _cloudDataService;
        private readonly ICloudAuthenticationService _cloudAuthenticationService;
        private readonly PRINOZO.Common.ComponentFramework.Data.Side _side;

        /// <summary>
        /// Snapshots read from the cloud. This dictionary is cleared and refilled on each
        /// successful read.
        /// </summary>
        private readonly IDictionary<string, CustomPresetSnapshot> _customPresetSnapshots = new Dictionary<string, CustomPresetSnapshot>();
        /// <summary>
        /// Edits captured from the aid, keyed by identifier. No code here clears it, so edits
        /// survive cloud re-reads, Clear and unloading.
        /// </summary>
        private readonly IDictionary<string, CustomPresetSnapshot> _updatedCustomPresetSnapshots = new Dictionary<string, CustomPresetSnapshot>();

        private IMarketedHearingAidController _marketedHearingAidController;
        private Framework.Communications.TasksAndTaskRunner.ICommunicationsTaskRunner _taskRunner;
        private bool _isDisposed;
        private FirmwareVersion _firmwareVersion;

        /// <summary>
        /// The change subscription is made only when a data service exists. The read done during
        /// construction runs without firmware or a task runner, so no upgrade tasks run yet.
        /// </summary>
        public FittingInstrumentCloudInformation(PRINOZO.Common.ComponentFramework.Data.Side side, bool isRemoteFitting, ICloudServiceManager cloudServiceManager)
        {
            _cloudDataService = cloudServiceManager.DataService;
            if (_cloudDataService != null)
            {
                _cloudDataService.PatientCustomPresetsChanged += CloudDataServiceOnPatientCustomPresetsChanged;
            }

            _cloudAuthenticationService = cloudServiceManager.AuthenticationService;
            _side = side;

            Initialize(isRemoteFitting);
        }

        /// <summary>
        /// Compares only against the sentinel, so any other identifier value counts as loaded.
        /// </summary>
        public bool IsCustomPresetLoaded => CurrentlyLoadedCustomPresetSnapshotIdentifier != InvalidCustomPresetSnapshotIdentifier;

        public string? CurrentlyLoadedCustomPresetSnapshotIdentifier { get; set; }

        public CustomPresetSnapshot? CurrentlyLoadedCustomPresetSnapshot => GetCustomPresetSnapshotByIdentifier(CurrentlyLoadedCustomPresetSnapshotIdentifier);

        public string CurrentlyLoadedCustomPresetName => CurrentlyLoadedCustomPresetSnapshot?.Name ?? string.Empty;

        /// <summary>
        /// NotChecked when no user is signed in. Ready when either the enrolled patient id or the
        /// mobile id is non-empty. Unauthorized otherwise.
        /// </summary>
        public CloudDataStatus DataStatus
        {
            get
            {
                // Patient is not in a workspace - not logged in
                if (_cloudAuthenticationService?.CurrentUser == null)
                {
                    return CloudDataStatus.NotChecked;
                }

                if (!string.IsNullOrEmpty(_cloudDataService!.EnrolledPatientId)
                    || !string.IsNullOrEmpty(_cloudDataService.EnrolledPatientMobileId))
                {
                    return CloudDataStatus.Ready;
                }

                return CloudDataStatus.Unauthorized;
            }
        }

        public bool IsRemoteFitting { get; private set; }

        public IDictionary<string, CustomPresetSnapshot> CustomPresetSnapshots
        {
            get
            {
                // Returns a new dictionary each call, so adding or removing keys in it does not
                // affect the stored state. For a key present in both sources, the edited snapshot
                // is returned.
                var mergedSnapshots = new Dictionary<string, CustomPresetSnapshot>(_updatedCustomPresetSnapshots);
                foreach (var key in _customPresetSnapshots.Keys.Where(x => !_updatedCustomPresetSnapshots.ContainsKey(x)))
                {
                    mergedSnapshots.Add(key, _customPresetSnapshots[key]);
                }

                return mergedSnapshots;
            }
        }

        public bool IsPatientConnectedToCurrentUser => _cloudDataService.IsPatientConnectedToCurrentUser;

        public string? RemoteProgrammingToken { get; private set; }

        public bool IsReadyToLoadCustomPresets { get; private set; }

        /// <summary>
        /// A patient is enrolled but the service returned no preset collection.
        /// </summary>
        public bool HasConnectionIssue => _cloudDataService != null && !string.IsNullOrEmpty(_cloudDataService.EnrolledPatientId) && _cloudDataService.PatientCustomPresets == null;

        public bool HasUpdatedCustomPresetSnapshots => _updatedCustomPresetSnapshots?.Any() ?? false;

        /// <summary>
        /// After storing the controller, firmware and runner, the snapshots are re-read so each
        /// cloud preset now passes through the upgrade task.
        /// </summary>
        public void BindToAid(IMarketedHearingAidController mhac, FirmwareVersion firmwareVersion, Framework.Communications.TasksAndTaskRunner.ICommunicationsTaskRunner taskRunner)
        {
            _marketedHearingAidController = mhac;
            _firmwareVersion = firmwareVersion;
            _taskRunner = taskRunner;
            ReadCustomPresetSnapshots();
        }

        /// <summary>
        /// Only the controller is cleared. The firmware version and task runner stay set for later
        /// reads.
        /// </summary>
        public void UnbindFromMarketedHearingAidController()
        {
            _marketedHearingAidController = null;
        }

        public void Clear()
        {
            // Resets the loaded identifier to the sentinel and re-reads from the cloud. Edits
            // already captured are kept.
            Initialize(IsRemoteFitting);
        }

        /// <summary>
        /// Captures the aid's current state as an edit of the loaded preset before marking nothing
        /// as loaded. Returns false, with no changes, when nothing was loaded.
        /// </summary>
        public bool UnloadCustomPreset()
        {
            _marketedHearingAidController.ThrowIfNull(nameof(_marketedHearingAidController));

            if (!IsCustomPresetLoaded)
            {
                return false;
            }

            MarkSelectedCustomPresetAsUpdated();
            CurrentlyLoadedCustomPresetSnapshotIdentifier = InvalidCustomPresetSnapshotIdentifier;

            return true;
        }

        public void LoadCustomPreset(string newPresetIdentifier, IEnumerable<ParameterIdentifier> ignoredParameters)
        {
            _marketedHearingAidController.ThrowIfNull(nameof(_marketedHearingAidController));

            // The outgoing preset's live state is saved first, so switching presets keeps its
            // edits.
            if (IsCustomPresetLoaded)
            {
                MarkSelectedCustomPresetAsUpdated();
            }

            // The lookup uses the merged view, so an edited version is loaded in preference to the
            // cloud one. An unknown identifier or missing values returns silently, and this method
            // never changes the loaded identifier.
            var customPresetDictionary = CustomPresetSnapshots;
            if (!customPresetDictionary.ContainsKey(newPresetIdentifier))
            {
                return;
            }

            var newInstrumentValues = customPresetDictionary[newPresetIdentifier].InstrumentValues;
            if (newInstrumentValues == null)
            {
                return;
            }

            // Parameters the caller wants left alone are removed from the values before they are
            // converted.
            foreach (var ignoredParameter in ignoredParameters)
            {
                newInstrumentValues.Remove(ignoredParameter);
            }

            // Digital values are turned into modeled values through the aid's electroacoustic
            // model and then deserialized into the virtual hearing aid.
            _marketedHearingAidController.HearingAidController.VirtualHearingAid.SerializationOrchestrator.Deserialize(newInstrumentValues.ToModeledValues(_marketedHearingAidController.HearingAidController.VirtualHearingAid.ElectroAcousticModel));
        }

        /// <summary>
        /// When includeCurrentPreset is set, the loaded preset's live state is captured first. The
        /// internal edits dictionary itself is returned, not a copy.
        /// </summary>
        public IDictionary<string, CustomPresetSnapshot> GetUpdatedCustomPresetSnapshots(bool includeCurrentPreset)
        {
            _marketedHearingAidController.ThrowIfNull(nameof(_marketedHearingAidController));

            if (IsCustomPresetLoaded && includeCurrentPreset)
            {
                MarkSelectedCustomPresetAsUpdated();
            }

            return _updatedCustomPresetSnapshots;
        }

        public string? GetCustomPresetNameByIdentifier(string customPresetSnapshotIdentifier)
        {
            return GetCustomPresetSnapshotByIdentifier(customPresetSnapshotIdentifier)?.Name;
        }

        /// <summary>
        /// Returns the parameter identifiers of the custom-preset-in-rotation position map. The
        /// result is empty when the aid, the feature or the map is missing.
        /// </summary>
        public static IEnumerable<ParameterIdentifier> GetParameterIdentifierIgnoredForCustomPresetLoad(IVirtualHearingAid? vha)
        {
            IEnumerable<ParameterIdentifier>? identifiers = vha?.GetComponent<IPresetEnabledFeature>()?.IsCustomPresetInRotation?.PositionMap.ParameterIdentifiers;
            return identifiers ?? Enumerable.Empty<ParameterIdentifier>();
        }

        private void CloudDataServiceOnPatientCustomPresetsChanged(object sender, EventArgs e)
        {
            ReadCustomPresetSnapshots();
        }

        private void ReadCustomPresetSnapshots()
        {
            // Without an enrolled patient or a signed-in user, this returns early and leaves the
            // existing snapshots and readiness flag untouched.
            if (string.IsNullOrEmpty(_cloudDataService?.EnrolledPatientId) || _cloudAuthenticationService?.CurrentUser == null)
            {
                return;
            }

            _customPresetSnapshots.Clear();

            var patientCustomPresets = _cloudDataService.PatientCustomPresets;
            // A null preset collection leaves the cloud dictionary empty and marks loading as not
            // ready.
            IsReadyToLoadCustomPresets = patientCustomPresets != null;

            if (patientCustomPresets == null)
            {
                return;
            }

            var customPresetsToUpdate = new List<CustomPresetUpdateInfo>();
            foreach (var patientCustomPreset in patientCustomPresets)
            {
                var customPreset = patientCustomPreset;
                // The upgrade runs only when bound to firmware and a runner. If a task fails, the
                // preset as read from the cloud is used.
                if (_firmwareVersion != null && _taskRunner != null)
                {
                    var updatePresetTask = new TaskUpdateCustomPreset(patientCustomPreset, _firmwareVersion, _side);
                    if (_taskRunner.ExecuteTask(updatePresetTask))
                    {
                        customPreset = updatePresetTask.CustomPreset;
                        if (updatePresetTask.UpdatedCustomPresetInfo != null)
                        {
                            customPresetsToUpdate.Add(updatePresetTask.UpdatedCustomPresetInfo);
                        }
                    }
                }

                // Each snapshot is built for this instance's side. Add throws if two presets share
                // a key.
                _customPresetSnapshots.Add(customPreset.Key, new CustomPresetSnapshot(customPreset.Value, _side.ToFittingSide()));
            }

            if (customPresetsToUpdate.Count > 0)
            {
                // Ignore the result if failed. this update is "best effort"
                _ = _cloudDataService.UpdateCustomPresetsAsync(customPresetsToUpdate);
            }
        }

        private void Initialize(bool isRemoteFitting)
        {
            CurrentlyLoadedCustomPresetSnapshotIdentifier = InvalidCustomPresetSnapshotIdentifier;
            IsRemoteFitting = isRemoteFitting;
            ReadCustomPresetSnapshots();
        }

        /// <summary>
        /// Serializes every mobile preset of the virtual hearing aid and concatenates their digital
        /// values into one set. The set is stored under the loaded identifier, keeping the original
        /// name and edge-mode flag and replacing any earlier edit. If the loaded identifier has no
        /// snapshot, nothing is recorded, although serialization has already happened.
        /// </summary>
        private void MarkSelectedCustomPresetAsUpdated()
        {
            _marketedHearingAidController.HearingAidController.VirtualHearingAid.ThrowIfNull("VirtualHearingAid");
            var mobilePresetInstrumentValues = new DigitalInstrumentValues();
            foreach (var mobilePreset in _marketedHearingAidController.HearingAidController.VirtualHearingAid.PresetConfiguration.MobilePresets)
            {
                mobilePresetInstrumentValues.AddRange(_marketedHearingAidController.HearingAidController.VirtualHearingAid.SerializationOrchestrator.SerializePreset(mobilePreset).ToDigitalValues());
            }

            // Keep the original name
            var currentCustomPreset = CurrentlyLoadedCustomPresetSnapshot;
            if (currentCustomPreset == null)
            {
                return;
            }

            // Overwrites any earlier edit for this identifier.
            _updatedCustomPresetSnapshots[CurrentlyLoadedCustomPresetSnapshotIdentifier] = new CustomPresetSnapshot(currentCustomPreset.Identifier, currentCustomPreset.Name, mobilePresetInstrumentValues, currentCustomPreset.IsEdgeModeSnapshot);
        }

        private CustomPresetSnapshot? GetCustomPresetSnapshotByIdentifier(string customPresetSnapshotIdentifier)
        {
            // Checks both dictionaries for the key, then reads from the merged view so an edit
            // takes precedence. An unknown identifier gives null.
            return _customPresetSnapshots.ContainsKey(customPresetSnapshotIdentifier) ||
                   _updatedCustomPresetSnapshots.ContainsKey(customPresetSnapshotIdentifier)
                ? CustomPresetSnapshots[customPresetSnapshotIdentifier]
                : null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes from the data service once. Later calls return at the _isDisposed check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_cloudDataService != null)
                {
                    _cloudDataService.PatientCustomPresetsChanged -= CloudDataServiceOnPatientCustomPresetsChanged;
                }
            }

            _isDisposed = true;
        }
    }
}
