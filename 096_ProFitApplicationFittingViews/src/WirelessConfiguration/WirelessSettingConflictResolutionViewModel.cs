/*
 * Builds a side-by-side view of the binaural pairing conflicts between a left and a right hearing
 * aid, and applies the user's choice of which side wins. The constructor creates a
 * BinauralConflictManager from both sides' virtual hearing aids and then calls RefreshViewModel.
 * RefreshViewModel groups the manager's conflicts by category and builds one Category per side.
 * Each Category gets a localized title from GetCategoryName and item labels from GetItemList,
 * which hands each category to a helper that reads the current positions of that side's
 * adjustments. The Select command runs the master side's preliminary actions, asks the manager to
 * resolve toward that side and raises CloseCommandExecuted; Cancel only raises the event.
 * RightCategoryList and LeftCategoryList are the state shared between the last refresh and the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Globalization;
using System.Windows.Input;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

using Zenrovio.Shared.Framework.MVVM;

using PRINOZO.Common.Definition;
using PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using ProFitStringEnums;
using ProFit.Framework.Utils;
using PRINOZO.Resources;
using System.Reflection.Metadata;
using RemoteControlType = PRINOZO.VirtualFitting.Features.Accessories.RemoteControlType;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    /// <summary>
    /// MEF's NonShared policy gives every import its own instance, so each dialog has its own
    /// conflict manager and its own category lists.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WirelessSettingConflictResolutionViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Assigned only in the constructor. GetConflicts on it feeds RefreshViewModel, and
        /// ResolveConflicts on it applies the side picked in SelectMaster.
        /// </summary>
        private readonly BinauralConflictManager _binauralConflictManager;

        /// <summary>
        /// MEF calls this constructor and supplies the fitting context, which the base class uses
        /// before the body runs.
        /// </summary>
        [ImportingConstructor]
        public WirelessSettingConflictResolutionViewModel(IFittingViewModelContext context) : base(context)
        {
            // The manager must exist before RefreshViewModel runs, because the refresh starts by
            // calling GetConflicts on it.
            _binauralConflictManager = new BinauralConflictManager(GetVirtualHearingAid(Side.Left), GetVirtualHearingAid(Side.Right));
            // Fills both category lists right away, so the view has data on first display and
            // SelectMaster never meets unassigned lists after construction.
            RefreshViewModel();
        }

        /// <summary>
        /// Rebuilds both lists from scratch. Because each category is added to the right and left
        /// lists in the same loop pass, index i in RightCategoryList and LeftCategoryList always
        /// names the same category.
        /// </summary>
        public void RefreshViewModel()
        {
            // Example: conflicts [Memories A, RemoteControl B, Memories C] become {Memories: [A,
            // C], RemoteControl: [B]}. With no conflicts the dictionary is empty, and both lists
            // end up empty.
            var groupedConflicts = _binauralConflictManager.GetConflicts()
                .GroupBy(conflict => conflict.PairingConflictCategory)
                .ToDictionary(conflictsGroup => conflictsGroup.Key, conflictsGroup => conflictsGroup.ToList());

            // Fresh lists are filled and then assigned, rather than editing the lists the view
            // currently holds.
            var rightCategoryList = new List<Category>();
            var leftCategoryList = new List<Category>();

            foreach (var entry in groupedConflicts)
            {
                // CategoryEnumName keeps the raw enum name, for example "Memories". CategoryName
                // is the localized title, which can differ between sides only for
                // SetButtonAssignment.
                var rightCategory = new Category
                {
                    CategoryEnumName = entry.Key.ToString(),
                    CategoryName = GetCategoryName(entry.Key, FittingSide.Right),
                    ItemList = GetItemList(entry.Key, entry.Value, FittingSide.Right)
                };
                rightCategoryList.Add(rightCategory);

                var leftCategory = new Category
                {
                    CategoryEnumName = entry.Key.ToString(),
                    CategoryName = GetCategoryName(entry.Key, FittingSide.Left),
                    ItemList = GetItemList(entry.Key, entry.Value, FittingSide.Left)
                };
                leftCategoryList.Add(leftCategory);
            }

            // Both properties are replaced together after the loop, so the two sides always
            // describe the same set of conflicts.
            RightCategoryList = rightCategoryList;
            LeftCategoryList = leftCategoryList;
        }

        /// <summary>
        /// Maps a category to its localized heading. The side is read only for SetButtonAssignment.
        /// WirelessStreamingMicrophoneSensitivity yields null, while unlisted categories yield an
        /// empty string.
        /// </summary>
        public string GetCategoryName(PairingConflictCategory pairingConflictCategory, FittingSide side)
        {
            switch (pairingConflictCategory)
            {
                case PairingConflictCategory.Memories:
                    return UITranslator.GetString(ProFitStringKeys.GetName);
                case PairingConflictCategory.RemoteControl:
                    return UITranslator.GetString(ProFitStringKeys.FavoriteButton);
                case PairingConflictCategory.StreamBoostMemoryAssignment:
                    return UITranslator.GetString(ProFitStringKeys.FourthMemory);
                case PairingConflictCategory.SetButtonAssignment:
                    // A null VirtualHearingAid or a missing user-controls component both leave
                    // this null, and that selects the generic set-button title below.
                    IUserControlsFeature userControlsFeature = Instruments[side].VirtualHearingAid?.GetComponent<IUserControlsFeature>();

                    if (userControlsFeature is null)
                    {
                        return UITranslator.GetString(ProFitStringKeys.SetButtonAction);
                    }
                    else
                    {
                        // One gesture on this side whose function is a tinnitus level control is
                        // enough to pick the tinnitus title. An empty gesture map gives false and
                        // the other title.
                        var hasTinnitusContol = userControlsFeature.Gestures.Values.Any(v => UserControlFunctionExtensions.IsTinnitusLevelControl(v.Position));

                        return hasTinnitusContol ? UITranslator.GetString(ProFitStringKeys.SetButtonTccAction) : UITranslator.GetString(ProFitStringKeys.SetButtonHackomaticAction);
                    }
                case PairingConflictCategory.MicrophoneSettingsPerMemory:
                    return UITranslator.GetString(ProFitStringKeys.BinauralMicrophoneLevelDuringStreamingConflictCategory);
                case PairingConflictCategory.OtherAccessoryDirectionality:
                    return UITranslator.GetString(ProFitStringKeys.BinauralOtherAccessoryDirectionalityConflictCategory);
                case PairingConflictCategory.OtherAccessoryDirectionalMicLevel:
                    return UITranslator.GetString(ProFitStringKeys.BinauralOtherAccessoryDirectionalMicLevelConflictCategory);
                case PairingConflictCategory.Directionality:
                    return UITranslator.GetString(ProFitStringKeys.Environment);
                case PairingConflictCategory.PhoneStreamingSound:
                    return UITranslator.GetString(ProFitStringKeys.BinauralPhoneStreamingSoundCategory);
                case PairingConflictCategory.ApplePhoneCallStreamingSound:
                    // The accessory-equalizer categories wrap their accessory name in the shared
                    // AccessoryEqualizerAdjustmentTitle format.
                    return GetAccessoryEqualizerAdjustmentTitle(UITranslator.GetString(ProFitStringKeys.BinauralAppleStreamingSoundDuringPhoneCallTitle));
                case PairingConflictCategory.WirelessStreamingMicrophoneSensitivity:
                    // Returns null, not an empty string. GetItemList likewise gives this category
                    // an empty item list.
                    return null;
                case PairingConflictCategory.MiniRemoteMic:
                    return GetAccessoryEqualizerAdjustmentTitle(UITranslator.GetString(ProFitStringKeys.BinauralMiniRemoteMicMicLevelConflictCategory));
                case PairingConflictCategory.NuanceTableMic:
                    return GetAccessoryEqualizerAdjustmentTitle(UITranslator.GetString(ProFitStringKeys.BinauralNuanceMicrophoneLevelConflictCategory));
                case PairingConflictCategory.TVStreaming:
                    return GetAccessoryEqualizerAdjustmentTitle(UITranslator.GetString(ProFitStringKeys.BinauralAudioStreamingEqualizerConflictCategory));
                case PairingConflictCategory.PhoneEqualizer:
                    return GetAccessoryEqualizerAdjustmentTitle(UITranslator.GetString(ProFitStringKeys.BinauralPhoneEqualizerConflictCategory));
                case PairingConflictCategory.RemoteMicStreaming:
                    return GetAccessoryEqualizerAdjustmentTitle(UITranslator.GetString(ProFitStringKeys.BinauralRemoteMicStreamingBoostLevelConflictCategory));
                case PairingConflictCategory.BroadcastAccessoryAutoStart:
                    return UITranslator.GetString(ProFitStringKeys.BinauralAutoStartStopAdjustment);
                case PairingConflictCategory.BroadcastAccessoryMicReduction:
                    // The LE Audio categories combine an accessory group name with an adjustment
                    // name, either microphone attenuation or equalizer, through
                    // GetAccessoryAdjustmentTitleWithCategory.
                    return GetAccessoryAdjustmentTitleWithCategory(UITranslator.GetString(ProFitStringKeys.LEAudioBroadcast), UITranslator.GetString(ProFitStringKeys.MicrophoneAttenuation));
                case PairingConflictCategory.OtherAccessoryMicReduction:
                    return GetAccessoryAdjustmentTitleWithCategory(UITranslator.GetString(ProFitStringKeys.LEAudioOther), UITranslator.GetString(ProFitStringKeys.MicrophoneAttenuation));
                case PairingConflictCategory.ZenrovioUnicastAccessoryMicReduction:
                    return GetAccessoryAdjustmentTitleWithCategory(UITranslator.GetString(ProFitStringKeys.LEAudioZenrovioUnicast), UITranslator.GetString(ProFitStringKeys.MicrophoneAttenuation));
                case PairingConflictCategory.OtherAccessoryEqualizer:
                    return GetAccessoryAdjustmentTitleWithCategory(UITranslator.GetString(ProFitStringKeys.LEAudioOther), UITranslator.GetString(ProFitStringKeys.Equalizer));
                case PairingConflictCategory.ZenrovioUnicastAccessoryEqualizer:
                    return GetAccessoryAdjustmentTitleWithCategory(UITranslator.GetString(ProFitStringKeys.LEAudioZenrovioUnicast), UITranslator.GetString(ProFitStringKeys.Equalizer));
                case PairingConflictCategory.TvStreamerAccessoryEqualizer:
                    return UITranslator.GetString(ProFitStringKeys.LEAudioTVStreamerEqualizer);
                case PairingConflictCategory.PhoneStreamingEqualizer:
                    return UITranslator.GetString(ProFitStringKeys.LEAudioRemoteMicEqualizer);
                default:
                    // Categories not listed here get an empty title, and GetItemList returns an
                    // empty item list for them as well.
                    return string.Empty;
            }
        }

        /// <summary>
        /// The format string receives adjustmentName as {0} and category as {1}, which is the
        /// reverse of the parameter order. Both arguments are already strings, so the invariant
        /// culture changes nothing in them.
        /// </summary>
        private static string GetAccessoryAdjustmentTitleWithCategory(string category, string adjustmentName)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                UITranslator.GetString(ProFitStringKeys.AccessoryAdjustmentTitleWithCategory),
                adjustmentName,
                category);
        }

        /// <summary>
        /// The localized format string gets the accessory title as its {0} argument, formatted with
        /// the current culture.
        /// </summary>
        private static string GetAccessoryEqualizerAdjustmentTitle(string accessoryTitle)
        {
            var format = UITranslator.GetString(ProFitStringKeys.AccessoryEqualizerAdjustmentTitle);
            return string.Format(CultureInfo.CurrentCulture, format, accessoryTitle);
        }

        /// <summary>
        /// Builds the item labels for one category on one side. Instruments[side] picks the
        /// instrument. The incoming conflicts are filtered to this category again before they are
        /// handed to the matching helper.
        /// </summary>
        private List<CategoryItem> GetItemList(PairingConflictCategory pairingConflictCategory, IEnumerable<Conflict> allConflicts, FittingSide side)
        {
            var fi = Instruments[side];
            // Where is lazy, so each helper that loops over conflictingItems runs the filter as it
            // enumerates.
            var conflictingItems = allConflicts.Where(f => f.PairingConflictCategory == pairingConflictCategory);

            // Finds the favorite-button adjustment for an instrument. It prefers the classic
            // accessories feature and falls back to the LE Audio feature. For example, an aid with
            // only the LE Audio component returns FavoriteButtonActionAdjustment, and an aid with
            // neither returns null.
            IAdjustment<FavoriteButtonAction> GetFavoriteButtonAdjustment(IFittingInstrument instrument)
            {
                var accessoriesFeature = instrument.VirtualHearingAid?.GetComponent<IAccessoriesFeature>();
                if (accessoriesFeature != null)
                {
                    // Once the classic accessories feature exists, its result is returned even
                    // when BleNonPairableAccessories is null, and the LE Audio feature is not
                    // consulted.
                    return accessoriesFeature.BleNonPairableAccessories?.FavoriteButtonAction;
                }

                var accessoriesLEAudioFeature = instrument.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>();
                if (accessoriesLEAudioFeature != null)
                {
                    return accessoriesLEAudioFeature.FavoriteButtonActionAdjustment;
                }

                return null;
            }

            // Each category goes to its own label builder. Only RemoteControl also receives the
            // local favorite-button lookup, as a delegate.
            switch (pairingConflictCategory)
            {
                case PairingConflictCategory.Directionality:
                    return GetDirectionalityStrings(fi, conflictingItems);
                case PairingConflictCategory.WirelessStreamingMicrophoneSensitivity:
                    return new List<CategoryItem>();
                case PairingConflictCategory.Memories:
                    return GetMemoryStrings(fi, conflictingItems);
                case PairingConflictCategory.MiniRemoteMic:
                    return GetMiniRemoteMicStrings(fi, conflictingItems);
                case PairingConflictCategory.NuanceTableMic:
                    return GetNuanceTableMicStrings(fi, conflictingItems);
                case PairingConflictCategory.ApplePhoneCallStreamingSound:
                    return GetApplePhoneCallStreamingSoundStrings(fi, conflictingItems);
                case PairingConflictCategory.PhoneEqualizer:
                    return GetPhoneEqualizerStrings(fi, conflictingItems);
                case PairingConflictCategory.PhoneStreamingSound:
                    return GetPhoneStreamingSoundStrings(fi, conflictingItems);
                case PairingConflictCategory.RemoteControl:
                    return GetRemoteControlStrings(fi, conflictingItems, GetFavoriteButtonAdjustment);
                case PairingConflictCategory.TVStreaming:
                    return GetTVStreamerStrings(fi, conflictingItems);
                case PairingConflictCategory.SetButtonAssignment:
                    return GetUserControlStrings(fi, conflictingItems, side);
                case PairingConflictCategory.RemoteMicStreaming:
                    return GetRemoteMicStreamingStrings(fi, conflictingItems);
                case PairingConflictCategory.MicrophoneSettingsPerMemory:
                    return GetMicrophoneStreamingStrings(fi, conflictingItems);
                // These eight LE Audio categories share one builder, which chooses the adjustment
                // by each conflict's AdjustmentName rather than by the category.
                case PairingConflictCategory.BroadcastAccessoryAutoStart:
                case PairingConflictCategory.BroadcastAccessoryMicReduction:
                case PairingConflictCategory.PhoneStreamingEqualizer:
                case PairingConflictCategory.OtherAccessoryMicReduction:
                case PairingConflictCategory.OtherAccessoryEqualizer:
                case PairingConflictCategory.ZenrovioUnicastAccessoryEqualizer:
                case PairingConflictCategory.ZenrovioUnicastAccessoryMicReduction:
                case PairingConflictCategory.TvStreamerAccessoryEqualizer:
                    return GetLEAudioAccessoryConflictItems(fi, pairingConflictCategory, conflictingItems);
                default:
                    // Unknown categories produce an empty ItemList, so SelectMaster's SelectMany
                    // simply skips such a category.
                    return new List<CategoryItem>();
            }
        }

        /// <summary>
        /// Adds one item per conflict whose AdjustmentName is one of the eight handled names. Any
        /// other name adds nothing. Each item shows the current-position label of the matching
        /// adjustment on the LE Audio accessories feature.
        /// </summary>
        private List<CategoryItem> GetLEAudioAccessoryConflictItems(IFittingInstrument fi, PairingConflictCategory category, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                // Looked up per conflict. If the LE Audio component or the adjustment is missing,
                // the null-conditionals leave ItemName null, but the item is still added.
                var accessoriesLEAudio = fi.VirtualHearingAid.GetComponent<IAccessoriesLEAudioFeature>();
                switch (conflictItem.AdjustmentName)
                {
                    case AdjustmentName.BroadcastAutoStartStopAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.BroadcastAutoStartStopAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    case AdjustmentName.TvStreamerBroadcastEqualizerAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.TVStreamerEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    case AdjustmentName.BroadcastMicrophoneAttenuationLevelAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.BroadcastMicrophoneAttenuationLevelAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    case AdjustmentName.OtherMicrophoneAttenuationLevelAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.OtherMicrophoneAttenuationLevelAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    case AdjustmentName.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    case AdjustmentName.OtherEqualizerAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.OtherEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    // The PhoneEqualizerAdjustment name is shown through the feature's
                    // PhoneStreamingEqualizerAdjustment property.
                    case AdjustmentName.PhoneEqualizerAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.PhoneStreamingEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                    case AdjustmentName.ZenrovioUnicastEqualizerAdjustment:
                        list.Add(new CategoryItem()
                        {
                            ItemName = accessoriesLEAudio?.ZenrovioUnicastEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                        });
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// Adds one item per GlobalAccessoryStreamingMicAttenuation conflict. Every such item reads
        /// the same adjustment, so two matching conflicts give two identical labels.
        /// </summary>
        private List<CategoryItem> GetMicrophoneStreamingStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.GlobalAccessoryStreamingMicAttenuation)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleNonPairableAccessories?.AidMicrophoneLevelDuringStreaming?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Matches RemoteMicStreamingEqualizerAdjustment conflicts and shows the label of the
        /// remote mic streaming equalizer on BleAccessories.
        /// </summary>
        private List<CategoryItem> GetRemoteMicStreamingStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.RemoteMicStreamingEqualizerAdjustment)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories?.RemoteMicStreamingEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Matches PhoneEqualizerAdjustment conflicts and shows the BleAccessories phone equalizer
        /// label, one item per match.
        /// </summary>
        private List<CategoryItem> GetPhoneEqualizerStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.PhoneEqualizerAdjustment)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories?.PhoneEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Matches the phone-call streaming equalizer conflicts and shows that equalizer's label on
        /// BleAccessories, one item per match.
        /// </summary>
        private List<CategoryItem> GetApplePhoneCallStreamingSoundStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.ApplePhoneCallStreamingEqualizerAdjustment)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories?.ApplePhoneCallStreamingEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Labels one memory. An auto-streaming preset shows only its environment name. Any other
        /// preset, including one whose accessories component is missing, since a null preset falls
        /// to false, gets the numbered "n. environment / indicator" text.
        /// </summary>
        private static CategoryItem GetCategoryItemForNonCustomPreset(IFittingInstrument fi, int presetIndex)
        {
            var hearingAid = fi.VirtualHearingAid;
            // FeaturePresets is indexed by the fitting preset index, so the accessories presets
            // must line up with the fitting preset numbering.
            var accessoriesFeaturePreset = hearingAid.GetComponent<IAccessoriesFeature>()?.FeaturePresets[presetIndex];
            string itemName =(accessoriesFeaturePreset?.IsAutoStreamingPreset ?? false) //auto streaming
                           ? PresetUtils.GetLocalizedCurrentEnvironmentName(hearingAid, presetIndex)
                           : GetStringForNonStreamBoostMemory(presetIndex, fi);
            return new CategoryItem() {ItemName = itemName };
        }

        /// <summary>
        /// Adds one item per fitting preset that PresetUtils does not treat as custom, whatever the
        /// conflicts contain. Indexes 0 to 3 get fixed environment names, and any later index uses
        /// the localized environment name.
        /// </summary>
        public static List<CategoryItem> GetDirectionalityStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var presetIndex in fi.VirtualHearingAid.PresetConfiguration.FittingPresets.Where(p => !PresetUtils.IsCustomPreset(fi.VirtualHearingAid, p)))
            {
                // Example: preset index 1 takes the speech-in-noise text. Index 5 falls to the
                // default arm and asks PresetUtils for that preset's environment name, passing
                // false.
                var stringKey = presetIndex switch
                {
                    0 => UITranslator.GetString(ProFitStringKeys.Quiet),
                    1 => UITranslator.GetString(ProFitStringKeys.SpeechInNoise),
                    2 => UITranslator.GetString(ProFitStringKeys.Noise),
                    3 => UITranslator.GetString(ProFitStringKeys.Music),
                    _ => PresetUtils.GetLocalizedCurrentEnvironmentName(fi.VirtualHearingAid, presetIndex, false),
                };

                // Appends this preset's directionality mode label to the name, so the row reads
                // like the environment name, a space, then the mode label.
                var directionalityString = GetDirectionalityString(stringKey, presetIndex, fi.VirtualHearingAid.GetComponent<IDirectionalityFeature>());
                list.Add(new CategoryItem() { ItemName = directionalityString });
            }
            return list;
        }

        /// <summary>
        /// Lists every fitting preset, custom ones included, through
        /// GetCategoryItemForNonCustomPreset. It then may add a NonStreamBoost row.
        /// </summary>
        public static List<CategoryItem> GetMemoryStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var virtualHearingAid = fi.VirtualHearingAid;
            // Stays null when the hearing aid or the preset-enabled component is missing, and the
            // null check below then suppresses the extra row.
            var presetFourIsInRotation = virtualHearingAid?.GetComponent<IPresetEnabledFeature>()?.IsPresetFourInRotation;

            // True when at least one conflict concerns MemoryFourInRotation.
            var shouldShowNonStreamBoost =
                conflictingItems
                .Where(a => a.AdjustmentName == AdjustmentName.MemoryFourInRotation)
                .ToList().Count > 0;

            var list = virtualHearingAid.PresetConfiguration.FittingPresets
                .Select(
                    presetIndex => GetCategoryItemForNonCustomPreset(fi, presetIndex))
                .ToList();

            // All three must hold. For example, a MemoryFourInRotation conflict with the rotation
            // adjustment at true adds the row, and the same conflict with the position at false
            // adds nothing.
            if (shouldShowNonStreamBoost && presetFourIsInRotation != null && presetFourIsInRotation.Position == true)
            {
                list.Add(new CategoryItem() { ItemName = UITranslator.GetString(ProFitStringKeys.NonStreamBoost) });
            }

            return list;
        }

        /// <summary>
        /// Matches the mini remote mic equalizer conflicts and shows that equalizer's label on
        /// BleAccessories. A missing accessories component leaves ItemName null.
        /// </summary>
        private List<CategoryItem> GetMiniRemoteMicStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.MiniRemoteMicStreamingEqualizerAdjustment)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.MiniRemoteMicStreamingEqualizerAdjustment?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Matches conflicts by the table-mic streaming equalizer name, but the label shown is the
        /// aid microphone level during that streaming, read from BleNonPairableAccessories.
        /// </summary>
        private List<CategoryItem> GetNuanceTableMicStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.NuanceStreamingEqualizerAdjustment)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories?.AidMicrophoneLevelDuringNuanceStreaming?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Matches PhoneMicStreamingMicAttenuation conflicts and shows the aid microphone level
        /// during phone streaming, one item per match.
        /// </summary>
        private List<CategoryItem> GetPhoneStreamingSoundStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.PhoneMicStreamingMicAttenuation)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleNonPairableAccessories?.AidMicrophoneLevelDuringPhoneStreaming?.GetCatLabelForCurrentPosition()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Produces at most one item: the favorite-button action label, and only when a
        /// FavoriteButtonAction conflict is present. Otherwise the list is empty.
        /// </summary>
        private static List<CategoryItem> GetRemoteControlStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems, Func<IFittingInstrument, IAdjustment<FavoriteButtonAction>> getFavoriteButtonAdjustment)
        {
            var list = new List<CategoryItem>();
            // Starts at 1 and becomes 3 only when a FavoriteButtonAction conflict exists. The
            // threshold check below tests for exactly that case.
            var indexOfRemoteTypeAdjustment = 1;

            if (conflictingItems.Select(c => c.AdjustmentName).Contains(AdjustmentName.FavoriteButtonAction))
            {
                indexOfRemoteTypeAdjustment = 3;
            }


            if (indexOfRemoteTypeAdjustment >= 3)
            {
                // The delegate supplied by GetItemList picks the classic or LE Audio
                // favorite-button adjustment for this instrument.
                var favoriteButtonActionAdjustment = getFavoriteButtonAdjustment(fi);

                // The localized FavoriteButtonAction format gets the adjustment's current label as
                // {0}.
                list.Add(
                    new CategoryItem() {ItemName = string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringKeys.FavoriteButtonAction),
                        favoriteButtonActionAdjustment.GetCatLabelForCurrentPosition())
                });
            }
            return list;
        }

        
        /// <summary>
        /// Matches TvStreamingEqualizerAdjustment conflicts and shows the TV streaming equalizer
        /// label on BleAccessories, one item per match.
        /// </summary>
        private List<CategoryItem> GetTVStreamerStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems)
        {
            var list = new List<CategoryItem>();

            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.TvStreamingEqualizerAdjustment)
                {
                    list.Add(new CategoryItem()
                    {
                        ItemName = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.TvStreamingEqualizerAdjustment.GetCatLabelForCurrentPosition()
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Adds one item per GestureAdjustments conflict. It shows the current function label of
        /// the gesture named by the conflict on this instrument.
        /// </summary>
        public static List<CategoryItem> GetUserControlStrings(IFittingInstrument fi, IEnumerable<Conflict> conflictingItems, FittingSide side)
        {


            var list = new List<CategoryItem>();
            var userControlGestures = fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.Gestures;
            foreach (var conflictItem in conflictingItems)
            {
                if (conflictItem.AdjustmentName == AdjustmentName.GestureAdjustments)
                {
                    // The conflict's AdjustmentKey is wrapped in a UserControlGesture to look up
                    // this instrument's setting for that gesture.
                    var userControlFunctionSetting = userControlGestures[new UserControlGesture(conflictItem.AdjustmentKey)];
                    // A gesture currently set to power off is flagged as the recommended value in
                    // the item.
                    var isRecommended = userControlFunctionSetting.Position.IsPowerOff();
                    var catLabelForCurrentPosition = userControlFunctionSetting.GetCatLabelForCurrentPosition();
                    list.Add(new CategoryItem() { ItemName = catLabelForCurrentPosition, IsRecommended = isRecommended });
                }
            }
            return list;
        }

        /// <summary>
        /// Joins the preset name and the preset's directionality mode label with one space. For
        /// example, the quiet text plus a space plus the mode label.
        /// </summary>
        private static string GetDirectionalityString(string presetString, int presetIndex, IDirectionalityFeature directionalityFeature)
        {
            return presetString + " " + directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.GetCatLabelForCurrentPosition();
        }

        /// <summary>
        /// Maps Basic, Intermediate and Advanced to their localized names. Any other remote control
        /// type yields an empty string.
        /// </summary>
        private static string GetRemoteControlTypeString(IAdjustment<RemoteControlType> remoteControlAdjustment)
        {
            string remoteTypeString = String.Empty;
            var remoteType = remoteControlAdjustment.Position;

            if (remoteType == RemoteControlType.Basic)
            {
                remoteTypeString = UITranslator.GetString(ProFitStringKeys.Basic);
            }
            else if (remoteType == RemoteControlType.Intermediate)
            {
                remoteTypeString = UITranslator.GetString(ProFitStringKeys.Intermediate);
            }
            else if (remoteType == RemoteControlType.Advanced)
            {
                remoteTypeString = UITranslator.GetString(ProFitStringKeys.Advanced);
            }

            return remoteTypeString;
        }

        /// <summary>
        /// Builds "n. environment / status", where n is one-based. For example, preset index 0 with
        /// an enabled memory-change indicator whose frequency label is 500 gives "1.
        /// &lt;environment&gt; / 500 Hz".
        /// </summary>
        private static string GetStringForNonStreamBoostMemory(int presetIndex, IFittingInstrument fi)
        {
            var indicatorsFeaturePreset = fi.VirtualHearingAid
                        .GetComponent<IIndicatorsFeature>()
                        ?.FeaturePresets[presetIndex];
            IIndicator indicator = null;
            // If the indicators component, the preset or the Indicators map is missing,
            // TryGetValue is skipped and indicator stays null, so the status stays at the Off
            // text.
            indicatorsFeaturePreset?.Indicators
                ?.TryGetValue(IndicatorEvent.MemoryChange, out indicator);
            // Default status, kept when there is no memory-change indicator or the indicator is
            // disabled.
            string prefix = UITranslator.GetString(ProFitStringKeys.Off);

            if (indicator != null && indicator.Enabled.Position)
            {
                // Order of preference: an enabled frequency with a Hz suffix first, then the
                // indicator phrase label, then the indicator style label when the phrase is null.
                prefix = (indicator.Frequency?.Enabled ?? false)
                            ? $"{indicator.Frequency.GetCatLabelForCurrentPosition()} {NGTranslationUtils.GetDormerex2String(PRINOZO.Resources.DORMEREX2StringKeys.Hz)}"
                            : indicator.IndicatorPhrase?.GetCatLabelForCurrentPosition()
                                ?? indicator.IndicatorStyle.GetCatLabelForCurrentPosition();
            }
            var indicatorStatus = prefix;

            // presetIndex + 1 turns the zero-based index into the number shown, so index 2 is
            // printed as "3.".
            return string.Format(
                                CultureInfo.CurrentCulture,
                                "{0}. {1} / {2}",
                                presetIndex + 1,
                                PresetUtils.GetLocalizedCurrentEnvironmentName(fi.VirtualHearingAid, presetIndex),
                                indicatorStatus);
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _CancelCommand ??= new DelegateCommand(ExecuteCancel); }
        }

        /// <summary>
        /// Closes with isCanceled true and changes nothing on either instrument.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            FireCloseCommandExecuted(true);
        }

        /// <summary>
        /// Carries whether the dialog was cancelled (true) or a side was selected (false).
        /// </summary>
        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;

        private void FireCloseCommandExecuted(bool isCanceled)
        {
            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(isCanceled));
        }

        /// <summary>
        /// Assigned by RefreshViewModel and read by SelectMaster. The right and left lists pair up
        /// category by category.
        /// </summary>
        public List<Category> RightCategoryList { get; set; }
        public List<Category> LeftCategoryList { get; set; }
        private DelegateCommand _CancelCommand;
        private DelegateCommand _SelectCommand;

        /// <summary>
        /// The command parameter must be a FittingSide. Conflicts are resolved first, and only then
        /// is the dialog closed with isCanceled false.
        /// </summary>
        private void ExecuteSelect(object parameter)
        {
            SelectMaster((FittingSide)parameter);
            FireCloseCommandExecuted(false);
        }

        /// <summary>
        /// The chosen side becomes the master and the other side the slave. For example, Right
        /// makes Left the slave and uses RightCategoryList's items.
        /// </summary>
        private void SelectMaster(FittingSide side)
        {
            var masterSide = side.ToSide();
            var slaveSide = masterSide == Side.Right ? Side.Left : Side.Right;
            var selectedCategoryItems = masterSide == Side.Right ? RightCategoryList : LeftCategoryList;
            var problematicCategoryItems = selectedCategoryItems;
            // Flattens the items of all of the master side's categories. Categories with an empty
            // ItemList contribute nothing.
            IEnumerable<CategoryItem> categoryItems = problematicCategoryItems.SelectMany(p => p.ItemList);

            foreach (var categoryItem in categoryItems)
            {
                // Preliminary actions run, in list order, before ResolveConflicts, so any
                // preparation they do on the master or slave instrument is in place when the
                // manager resolves.
                categoryItem.PreliminaryAction?.Invoke(GetInstrument(masterSide), GetInstrument(slaveSide));
            }
            // The manager applies the master side's settings to resolve the conflicts it reported.
            _binauralConflictManager.ResolveConflicts(masterSide);
        }
        /// <summary>
        /// Created on first access. Its parameter is passed to ExecuteSelect as the side to keep.
        /// </summary>
        public ICommand SelectCommand
        {
            get { return _SelectCommand ??= new DelegateCommand(ExecuteSelect); }
        }

    }
}
