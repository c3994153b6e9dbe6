/*
 * Loads voice phrase records from a voice language data provider, checks each one, and hands them
 * to an indicator phrase parameter provider that either writes them to the device or compares them
 * with what the device holds. Most update and validation methods run under one AsyncLock, so only
 * one of them touches the shared phrase fields and the provider at a time. The full-set paths
 * clear the ten optional phrase fields, refill them according to the emergency management flag and
 * the firmware platform, and pass them in a fixed order to the provider. The specific-phrase paths
 * work only when the provider also implements the Piccolo interface and the constructor flag
 * allows targeted phrases. A phrase counts as valid only when it is non-null, declares at least
 * one byte, and declares no fewer bytes than its data holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Parameters;
using Nito.AsyncEx;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class IndicatorPhraseService : IIndicatorPhraseService
    {
        /// <summary>
        /// Initialised to null; the NeedsDependency attribute marks it for the component framework
        /// to fill. Only ResolveConflictingPresetNamesAsync and
        /// WriteMemoryVoicePhrasesForHearingProtectionAsync use it.
        /// </summary>
        [NeedsDependency]
        private IDigitalParameterAccess _parameterAccess = null;

        [NeedsDependency]
        private IVoiceLanguageDataProvider _dataProvider = null;

        /// <summary>
        /// Assigned once in the constructor; the attribute marks the provider's own members for
        /// dependency filling.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IIndicatorPhraseParameterProvider _parameterProvider = null;
        /// <summary>
        /// These ten fields are scratch state shared by UpdateIndicatorPhrasesAsync and
        /// IsVoicePhraseDataOnDeviceValidAsync. Both reset all ten to null under the lock before
        /// refilling them, so a phrase that doesn't apply to this platform or feature set reaches
        /// the provider as null.
        /// </summary>
        private IVoicePhrase _emergencyManagementAlertSentPhrase = null;
        private IVoicePhrase _emergencyManagementAlertDeliveredPhrase = null;
        private IVoicePhrase _emergencyManagementAlertCanceledPhrase = null;
        private IVoicePhrase _emergencyManagementAlertFailurePhrase = null;
        private IVoicePhrase _volumeControlDefaultVolumePhrase = null;
        private IVoicePhrase _volumeControlMaximumVolumePhrase = null;
        private IVoicePhrase _volumeControlMinimumVolumePhrase = null;
        private IVoicePhrase _volumeControlLouderPhrase = null;
        private IVoicePhrase _volumeControlSofterPhrase = null;
        private IVoicePhrase _phoneLeftBehindPhrase = null;
        private readonly ICategorizedLogger _logger;
        private readonly FirmwarePlatform _firmwarePlatform;
        /// <summary>
        /// Gates UpdateSpecificIndicatorPhrasesAsync and
        /// CheckIfSpecificPhraseDataOnDeviceIsValidAsync; it defaults to false in the constructor.
        /// </summary>
        private readonly bool _canTargetSpecificPhrases;

        /// <summary>
        /// Evaluated on every access with an "as" cast, so it is null whenever the provider
        /// implements only the base interface. The specific-phrase methods treat null as a legacy
        /// device.
        /// </summary>
        private IIndicatorPhraseParameterProviderPiccolo PiccoloParameterProvider { get { return _parameterProvider as IIndicatorPhraseParameterProviderPiccolo; } }

        public VoicePhraseGeneration PhraseGeneration
        {
            get
            {
                return _parameterProvider.PhraseGeneration;
            }
        }

        /// <summary>
        /// Nito's AsyncLock is not reentrant, so a method that holds it must not call another
        /// locked method. WriteMemoryVoicePhrasesForHearingProtectionAsync therefore calls
        /// UpdateIndicatorPhraseAsync without taking the lock itself.
        /// </summary>
        private readonly AsyncLock _serviceLock = new AsyncLock();

        public IndicatorPhraseService(IIndicatorPhraseParameterProvider parameterProvider, ICategorizedLogger logger, FirmwarePlatform firmwarePlatform, bool canTargetSpecificPhrases = false)
        {
            _logger = logger;
            _firmwarePlatform = firmwarePlatform;
            _parameterProvider = parameterProvider;
            _canTargetSpecificPhrases = canTargetSpecificPhrases;
        }

        /// <summary>
        /// Looks the phrase up by master name within the voice set, then always commits the write.
        /// It throws ArgumentException before anything reaches the device if the record fails
        /// PhraseDataIsValid.
        /// </summary>
        public async Task UpdateIndicatorPhraseByMasterIdAsync(string masterVoicePhrase, int voiceSetId, int index)
        {
            // The using block releases the lock when the block exits, including when it exits by
            // an exception.
            using (await _serviceLock.LockAsync().ConfigureAwait(false))
            {
                var timer = Stopwatch.StartNew();

                _logger.Info(Invariant($"Starting indicator phrase update. VoicePhraseMasterName:{masterVoicePhrase}, VoiceSetId:{voiceSetId}, Index:{index}"));
                var phraseData = _dataProvider.GetPhraseData(masterVoicePhrase, voiceSetId);
                _logger.Info(Invariant($"Acquired Voice Phrase Data. {timer.Elapsed} elapsed."));
                if (!PhraseDataIsValid(phraseData))
                {
                    throw new ArgumentException(Invariant($"Voice phrase from the database for the VoicePhraseMasterName {masterVoicePhrase} and VoiceSetId {voiceSetId} is not valid."));
                }
                await _parameterProvider.SetPhraseAsync(phraseData, index, true).ConfigureAwait(false);
                _logger.Info(Invariant($"Indicator Phrase update complete. {timer.Elapsed} elapsed."));
            }
        }

        /// <summary>
        /// Same flow as the master-name overload, but looks the phrase up by its numeric id and
        /// forwards commitWrites to SetPhraseAsync unchanged.
        /// </summary>
        public async Task UpdateIndicatorPhraseAsync(int voicePhraseId, int index, bool commitWrites = true)
        {
            using (await _serviceLock.LockAsync().ConfigureAwait(false))
            {
                var timer = Stopwatch.StartNew();

                _logger.Info(Invariant($"Starting indicator phrase update. VoicePhraseId:{voicePhraseId}, Index:{index}"));
                var phraseData = _dataProvider.GetPhraseData(voicePhraseId);
                _logger.Info(Invariant($"Acquired Voice Phrase Data. {timer.Elapsed} elapsed."));
                if (!PhraseDataIsValid(phraseData))
                {
                    throw new ArgumentException(Invariant($"Voice phrase from the database for the VoicePhraseId {voicePhraseId} is not valid."));
                }
                await _parameterProvider.SetPhraseAsync(phraseData, index, commitWrites).ConfigureAwait(false);
                _logger.Info(Invariant($"Indicator Phrase update complete. {timer.Elapsed} elapsed."));
            }
        }

        /// <summary>
        /// Each key of masterVoicePhrases is carried through unchanged as the key of the preset
        /// dictionary, paired with the phrase fetched for its master name. Every lookup goes
        /// through GetPhraseData, which throws on the first invalid phrase. Because SetPhrasesAsync
        /// comes last, nothing is sent to the device unless every requested phrase passes.
        /// </summary>
        public async Task UpdateIndicatorPhrasesAsync(IReadOnlyDictionary<int, string> masterVoicePhrases, int voiceSetId, bool hasEmergencyManagementFeature = false)
        {
            using (await _serviceLock.LockAsync().ConfigureAwait(false))
            {
                var timer = Stopwatch.StartNew();

                _logger.Info(Invariant($"Starting indicator phrase update. VoiceSetId:{voiceSetId}"));
                var presetPhrasesData = GetPresetPhrasesData(masterVoicePhrases, voiceSetId);
                var batteryPhrase = GetPhraseData("Battery", voiceSetId);
                // The reset keeps phrases from an earlier call, possibly made with a different
                // feature flag, from leaking into this write.
                _emergencyManagementAlertSentPhrase = null;
                _emergencyManagementAlertDeliveredPhrase = null;
                _emergencyManagementAlertCanceledPhrase = null;
                _emergencyManagementAlertFailurePhrase = null;
                _volumeControlDefaultVolumePhrase = null;
                _volumeControlMaximumVolumePhrase = null;
                _volumeControlMinimumVolumePhrase = null;
                _volumeControlLouderPhrase = null;
                _volumeControlSofterPhrase = null;
                _phoneLeftBehindPhrase = null;

                if (hasEmergencyManagementFeature)
                {
                    _emergencyManagementAlertSentPhrase = GetPhraseData("AlertSent", voiceSetId);
                    _emergencyManagementAlertDeliveredPhrase = GetPhraseData("AlertReceived", voiceSetId);
                    _emergencyManagementAlertCanceledPhrase = GetPhraseData("AlertCancelled", voiceSetId);
                    // The failure phrase sits inside the feature check. On a non-Piccolo platform
                    // with the feature on, the three alert phrases are loaded and the failure
                    // phrase stays null.
                    if (_firmwarePlatform.IsPiccolo())
                    {
                        _emergencyManagementAlertFailurePhrase = GetPhraseData("AlertFailure", voiceSetId);
                    }
                }

                if (_firmwarePlatform.IsPiccolo())
                {
                    _volumeControlDefaultVolumePhrase = GetPhraseData("Default Volume", voiceSetId);
                    _volumeControlMaximumVolumePhrase = GetPhraseData("Maximum Volume", voiceSetId);
                    _volumeControlMinimumVolumePhrase = GetPhraseData("Minimum Volume", voiceSetId);
                    _volumeControlLouderPhrase = GetPhraseData("Louder", voiceSetId);
                    _volumeControlSofterPhrase = GetPhraseData("Softer", voiceSetId);
                }

                // This check is independent of the Piccolo check. The phone-left-behind phrase is
                // loaded for Rainier and for any platform that IsAtLeast ranks at or above it.
                if (_firmwarePlatform.IsAtLeast(FirmwarePlatform.Rainier))
                {
                    _phoneLeftBehindPhrase = GetPhraseData("PhoneLeftBehind", voiceSetId);
                }

                _logger.Info(Invariant($"Acquired Voice Phrase Data. {timer.Elapsed} elapsed."));
                // The arguments are positional and must stay in this order; ValidatePhrasesAsync
                // below receives the same sequence.
                await _parameterProvider.SetPhrasesAsync(
                    presetPhrasesData,
                    batteryPhrase,
                    _emergencyManagementAlertSentPhrase,
                    _emergencyManagementAlertDeliveredPhrase,
                    _emergencyManagementAlertCanceledPhrase,
                    _emergencyManagementAlertFailurePhrase,
                    _volumeControlDefaultVolumePhrase,
                    _volumeControlMaximumVolumePhrase,
                    _volumeControlMinimumVolumePhrase,
                    _volumeControlLouderPhrase,
                    _volumeControlSofterPhrase,
                    _phoneLeftBehindPhrase)
                    .ConfigureAwait(false);
                _logger.Info(Invariant($"Indicator Phrase update complete. {timer.Elapsed} elapsed."));
            }
        }

        /// <summary>
        /// Returns true when the provider reports no differing phrases. A null collection also
        /// yields true, because the lifted comparison null &gt; 0 is false. For example, a Count of
        /// 0 gives true and a Count of 2 gives false.
        /// </summary>
        public async Task<bool> CheckIfSpecificPhraseDataOnDeviceIsValidAsync(IReadOnlyCollection<VoicePhraseMasterName> phrasesToCheck, int voiceSetId)
        {
            using (await _serviceLock.LockAsync().ConfigureAwait(false))
            {
                // The legacy-device check runs before the flag check, so a legacy device always
                // gets NotImplementedException whatever the flag is.
                if (PiccoloParameterProvider == null)
                {
                    _logger.Error("Cannot call CheckIfSpecificPhraseDataOnDeviceIsValidAsync on legacy SSI devices.");
                    throw new NotImplementedException("Cannot call CheckIfSpecificPhraseDataOnDeviceIsValidAsync on legacy SSI devices.");
                }
                if (!_canTargetSpecificPhrases)
                {
                    _logger.Warn("CheckIfSpecificPhraseDataOnDeviceIsValidAsync is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use CheckIfSpecificPhraseDataOnDeviceIsValidAsync instead.");
                    throw new InvalidOperationException("CheckIfSpecificPhraseDataOnDeviceIsValidAsync is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use CheckIfSpecificPhraseDataOnDeviceIsValidAsync instead.");
                }

                // Each requested name becomes a device index through VoicePhraseIndices, paired
                // with that name's record. An unmapped name makes the indexer throw, and two names
                // that map to the same index make ToDictionary throw, both before any validation.
                var specifiedPhrases = phrasesToCheck.ToDictionary(
                    x => PiccoloParameterProvider.VoicePhraseIndices[x],
                    x => _dataProvider.GetPhraseData((string)x, voiceSetId));
                // FirstOrDefault yields the first failing pair, if any. The Any check below decides
                // whether one exists, since a failing pair may itself hold a null Value.
                var firstInvalid = specifiedPhrases.FirstOrDefault(x => !PhraseDataIsValid(x.Value));
                if (specifiedPhrases.Any(x => !PhraseDataIsValid(x.Value)))
                {
                    // Single recovers the master name from the failing index, which requires
                    // exactly one entry in VoicePhraseIndices to map to that index.
                    _logger.Error($"Voice phrase data was not valid for phrase ID {firstInvalid.Value?.PhraseIdentifier} ({PiccoloParameterProvider.VoicePhraseIndices.Single(x => x.Value == firstInvalid.Key).Key}).");
                    throw new InvalidOperationException($"Voice phrase data was not valid for phrase ID {firstInvalid.Value?.PhraseIdentifier} ({PiccoloParameterProvider.VoicePhraseIndices.Single(x => x.Value == firstInvalid.Key).Key}).");
                }

                // The comparison is delegated to the Piccolo provider and sees only the specified
                // indices, not the full phrase set.
                var differenceCollection = await PiccoloParameterProvider.CheckForSpecificInvalidPhrasesAsync(specifiedPhrases).ConfigureAwait(false);
                return !(differenceCollection?.Count > 0);
            }
        }

        /// <summary>
        /// Builds and validates the index-to-phrase dictionary exactly as
        /// CheckIfSpecificPhraseDataOnDeviceIsValidAsync does. Only after every phrase passes does
        /// it write them with WriteSpecificPhrasesAsync.
        /// </summary>
        public async Task UpdateSpecificIndicatorPhrasesAsync(
            IReadOnlyCollection<VoicePhraseMasterName> phrases,
            int voiceSetId)
        {
            using (await _serviceLock.LockAsync().ConfigureAwait(false))
            {
                if (PiccoloParameterProvider == null)
                {
                    _logger.Error("Cannot call CheckIfSpecificPhraseDataOnDeviceIsValidAsync on legacy SSI devices.");
                    throw new NotImplementedException("Cannot call CheckIfSpecificPhraseDataOnDeviceIsValidAsync on legacy SSI devices.");
                }
                if (!_canTargetSpecificPhrases)
                {
                    _logger.Warn("UpdateSpecificIndicatorPhrasesAsync is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use UpdateIndicatorPhrasesAsync instead.");
                    throw new InvalidOperationException("UpdateSpecificIndicatorPhrasesAsync is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use UpdateIndicatorPhrasesAsync instead.");
                }

                // As in the check method, unmapped or duplicate-index names throw here, before any
                // data provider result is validated.
                var specifiedPhrases = phrases.ToDictionary(
                    x => PiccoloParameterProvider.VoicePhraseIndices[x],
                    x => _dataProvider.GetPhraseData((string)x, voiceSetId));
                var firstInvalid = specifiedPhrases.FirstOrDefault(x => !PhraseDataIsValid(x.Value));
                if (specifiedPhrases.Any(x => !PhraseDataIsValid(x.Value)))
                {
                    _logger.Error($"Voice phrase data was not valid for phrase ID {firstInvalid.Value?.PhraseIdentifier} ({PiccoloParameterProvider.VoicePhraseIndices.Single(x => x.Value == firstInvalid.Key).Key}).");
                    throw new InvalidOperationException($"Voice phrase data was not valid for phrase ID {firstInvalid.Value?.PhraseIdentifier} ({PiccoloParameterProvider.VoicePhraseIndices.Single(x => x.Value == firstInvalid.Key).Key}).");
                }

                await PiccoloParameterProvider.WriteSpecificPhrasesAsync(specifiedPhrases).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gathers the same phrase set as UpdateIndicatorPhrasesAsync and overwrites the same
        /// shared fields, but asks the provider to validate instead of write. Only the first tuple
        /// element of the result is returned.
        /// </summary>
        public async Task<bool> IsVoicePhraseDataOnDeviceValidAsync(IReadOnlyDictionary<int, string> masterPresetVoicePhrases, int voiceSetId, bool hasEmergencyManagementFeature = false)
        {
            using (await _serviceLock.LockAsync().ConfigureAwait(false))
            {
                if (voiceSetId == 0)
                {
                    // No voice phrases on this device.
                    return true;
                }
                // An invalid record throws ArgumentException from GetPhraseData; it does not
                // return false.
                var presetPhrasesData = GetPresetPhrasesData(masterPresetVoicePhrases, voiceSetId);
                var batteryPhrase = GetPhraseData("Battery", voiceSetId);
                _emergencyManagementAlertSentPhrase = null;
                _emergencyManagementAlertDeliveredPhrase = null;
                _emergencyManagementAlertCanceledPhrase = null;
                _emergencyManagementAlertFailurePhrase = null;
                _volumeControlDefaultVolumePhrase = null;
                _volumeControlMaximumVolumePhrase = null;
                _volumeControlMinimumVolumePhrase = null;
                _volumeControlLouderPhrase = null;
                _volumeControlSofterPhrase = null;
                _phoneLeftBehindPhrase = null;

                if (hasEmergencyManagementFeature)
                {
                    _emergencyManagementAlertSentPhrase = GetPhraseData("AlertSent", voiceSetId);
                    _emergencyManagementAlertDeliveredPhrase = GetPhraseData("AlertReceived", voiceSetId);
                    _emergencyManagementAlertCanceledPhrase = GetPhraseData("AlertCancelled", voiceSetId);
                    if (_firmwarePlatform.IsPiccolo())
                    {
                        _emergencyManagementAlertFailurePhrase = GetPhraseData("AlertFailure", voiceSetId);
                    }
                }

                if (_firmwarePlatform.IsPiccolo())
                {
                    _volumeControlDefaultVolumePhrase = GetPhraseData("Default Volume", voiceSetId);
                    _volumeControlMaximumVolumePhrase = GetPhraseData("Maximum Volume", voiceSetId);
                    _volumeControlMinimumVolumePhrase = GetPhraseData("Minimum Volume", voiceSetId);
                    _volumeControlLouderPhrase = GetPhraseData("Louder", voiceSetId);
                    _volumeControlSofterPhrase = GetPhraseData("Softer", voiceSetId);
                }

                if (_firmwarePlatform.IsAtLeast(FirmwarePlatform.Rainier))
                {
                    _phoneLeftBehindPhrase = GetPhraseData("PhoneLeftBehind", voiceSetId);
                }

                // The same positional order as SetPhrasesAsync.
                var validationResult = await _parameterProvider.ValidatePhrasesAsync(
                    presetPhrasesData,
                    batteryPhrase,
                    _emergencyManagementAlertSentPhrase,
                    _emergencyManagementAlertDeliveredPhrase,
                    _emergencyManagementAlertCanceledPhrase,
                    _emergencyManagementAlertFailurePhrase,
                    _volumeControlDefaultVolumePhrase,
                    _volumeControlMaximumVolumePhrase,
                    _volumeControlMinimumVolumePhrase,
                    _volumeControlLouderPhrase,
                    _volumeControlSofterPhrase,
                    _phoneLeftBehindPhrase)
                    .ConfigureAwait(false);

                return validationResult.Item1;
            }
        }

        /// <summary>
        /// This method and the two read methods after it pass straight through to the provider
        /// without taking the service lock.
        /// </summary>
        public async Task<int> GetCurrentVoiceSetIdAsync()
        {
            return await _parameterProvider.GetCurrentVoiceSetIdAsync().ConfigureAwait(false);
        }

        public async Task<List<int>> GetCurrentPhraseIdsAsync()
        {
            return await _parameterProvider.GetCurrentPhraseIdsAsync().ConfigureAwait(false);
        }

        public async Task<object> GetCurrentPresetEnvironmentAsync(int presetIndex)
        {
            return await _parameterProvider.GetCurrentPresetEnvironmentAsync(presetIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the current phrase ids, keeps at most the first four, and reads one preset
        /// environment for each index. It asks the data provider for matching names and writes them
        /// to BleConfiguration Memory1Name, Memory2Name and onward. This method does not take the
        /// service lock.
        /// </summary>
        public async Task ResolveConflictingPresetNamesAsync()
        {
            // Take is lazy, but it runs over a list that is already materialised, so the later
            // Count() and ToArray() calls simply re-enumerate it.
            var phraseIds = (await _parameterProvider.GetCurrentPhraseIdsAsync().ConfigureAwait(false)).Take(4);
            // The array always has four slots. For example, with three phrase ids, slots 0 to 2
            // hold the read environments and slot 3 stays 0.
            var environmentIds = new int[4];

            for (int index = 0; index < phraseIds.Count(); ++index) 
            {
                // Unboxing the returned object to int throws InvalidCastException unless the boxed
                // value is an int.
                environmentIds[index] = (int)await _parameterProvider.GetCurrentPresetEnvironmentAsync(index).ConfigureAwait(false);
            }

            var names = _dataProvider.CreateProfessionalPresetNames(phraseIds.ToArray(), environmentIds).ToArray();

            var parameterWrites = new DigitalInstrumentValues();

            // Parameter names are one-based, so the first name goes to Memory1Name. The number of
            // writes follows the number of names returned, not the phrase count.
            int nameIndex = 1;
            foreach(var name in names)
            {
                var parameter = new ParameterIdentifier("BleConfiguration", Invariant($"Memory{nameIndex}Name"));
                parameterWrites[parameter] = name;
                ++nameIndex;
            }

            // All names are written in one batch, with ForceWrite passed as the mirrored-parameter
            // option.
            _parameterAccess.WriteValues(parameterWrites, MirroredParameterOption.ForceWrite, true);
        }

        /// <summary>
        /// Keeps each preset key paired with its record. Since the input is a dictionary, Add
        /// cannot hit a duplicate key.
        /// </summary>
        private Dictionary<int, IVoicePhrase> GetPresetPhrasesData(IReadOnlyDictionary<int, string> presetPhrases, int voiceSetId)
        {
            var presetPhrasesData = new Dictionary<int, IVoicePhrase>();
            foreach (var presetPhrase in presetPhrases)
            {
                var voicePhrase = GetPhraseData(presetPhrase.Value, voiceSetId);
                presetPhrasesData.Add(presetPhrase.Key, voicePhrase);
            }
            return presetPhrasesData;
        }

        /// <summary>
        /// Wraps the name-based lookup so that an invalid record becomes an ArgumentException
        /// naming the phrase and the voice set.
        /// </summary>
        private IVoicePhrase GetPhraseData(string voicePhrase, int voiceSetId)
        {
            var phraseData = _dataProvider.GetPhraseData(voicePhrase, voiceSetId);
            if (!PhraseDataIsValid(phraseData))
            {
                throw new ArgumentException(Invariant($"Voice phrase from the database for the VoicePhraseMasterName {voicePhrase} and VoiceSetId {voiceSetId} is not valid."));
            }

            return phraseData;
        }

        /// <summary>
        /// A phrase is invalid when it is null, when it declares fewer than one byte, or when it
        /// declares fewer bytes than PhraseData holds. For example, a declared size of 10 with 12
        /// data entries is invalid, while a declared size of 12 with 10 entries passes.
        /// </summary>
        private static bool PhraseDataIsValid(IVoicePhrase phrase)
        {
            if (phrase == null)
            {
                return false;
            }

            if (phrase.PhraseDataSizeInBytes < 1)
            {
                return false;
            }

            if (phrase.PhraseDataSizeInBytes < phrase.PhraseData.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Supports one configuration: the HearingAidConfigurationId must equal the Tws constant,
        /// and any other value throws NotImplementedException. The four default names map in order
        /// to indicator indices 0 through 3.
        /// </summary>
        public async Task WriteMemoryVoicePhrasesForHearingProtectionAsync()
        {
            const int Tws = 30526;
            var ecosystem = await _parameterAccess.ReadValueAsync<int>(TeldeLia.Parameters.ManufacturerDataArea.Mda.HearingAidConfigurationId, true, true).ConfigureAwait(false);
            string[] phraseDefaults;
            if (ecosystem == Tws)
            {
                phraseDefaults = new[] { "Transparency", "Machine", "Enhance", "EnhancePlus" };
            }
            else
            {
                throw new NotImplementedException("This method needs to be updated for HearingAidConfigurationId: " + ecosystem);
            }

            // The voice set comes from the device's Indicator SpeechSetIdentifier parameter.
            var voiceSetId = await _parameterAccess.ReadValueAsync<int>(new ParameterIdentifier("Indicator", "SpeechSetIdentifier"), true, true).ConfigureAwait(false);
            var indicatorIds = new List<int>();
            for (var index = 0; index < phraseDefaults.Length; index++)
            {
                // Only a null check is made here. Full validation happens later, when
                // UpdateIndicatorPhraseAsync fetches each phrase again by id.
                var phrase = _dataProvider.GetPhraseData(phraseDefaults[index], voiceSetId);
                if (phrase == null)
                {
                    throw new InvalidOperationException("Cannot find phrase data for " + phraseDefaults[index] + " with VoiceSetId " + voiceSetId);
                }

                // All ids are collected before any write, so a missing phrase stops the method
                // before anything reaches the device.
                indicatorIds.Add(phrase.PhraseIdentifier);
            }

            // Each call takes the lock on its own and commits its write. If a later phrase fails
            // validation, the earlier indices stay written.
            for (var index = 0; index < indicatorIds.Count; index++)
            {
                await UpdateIndicatorPhraseAsync(indicatorIds[index], index).ConfigureAwait(false);
            }
        }
    }
}
