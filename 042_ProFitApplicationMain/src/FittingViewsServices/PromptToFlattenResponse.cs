/*
 * Warns that reserve-gain changes will flatten the frequency response, for tinnitus and for volume
 * control, and asks whether to continue. Both prompts build their text through ComposeMessage. It
 * first keeps only the visible and enabled memories on each side, then writes either one message
 * covering both ears or one sentence per side. Memories are named by their one-based number, or by
 * a translated streaming synonym for auto-streaming presets. The instruments, their virtual
 * hearing aids and the CROS transmitter side are read once in the constructor, and each answer is
 * recorded in telemetry.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Application.Main.FittingViewsServices
{
    [Export(typeof(IPromptToFlattenResponse))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PromptToFlattenResponse : IPromptToFlattenResponse
    {
        /// <summary>
        /// Both pairs are indexed by FittingSide and hold what the model had when the constructor
        /// ran; a null instrument gives a null aid for that side.
        /// </summary>
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;
        private readonly IReadOnlyPair<IVirtualHearingAid> _virtualHearingAids;

        [ImportingConstructor]
        public PromptToFlattenResponse(FittingModel fittingModel)
        {
            IFittingInstrument leftFittingInstrument = fittingModel.LeftFittingInstrument;
            IFittingInstrument rightFittingInstrument = fittingModel.RightFittingInstrument;

            _fittingInstruments = new Pair<IFittingInstrument>(leftFittingInstrument, rightFittingInstrument);
            _virtualHearingAids = new Pair<IVirtualHearingAid>(leftFittingInstrument?.VirtualHearingAid, rightFittingInstrument?.VirtualHearingAid);
            CrosTransmitterSide = fittingModel.CrosTransmitterSide;
        }

        public FittingSide CrosTransmitterSide { get; }

        /// <summary>
        /// Narrows a Binaural request to the side opposite CrosTransmitterSide. For example,
        /// Binaural with CrosTransmitterSide Left becomes Right, and the reverse. A non-Binaural
        /// side, or a CrosTransmitterSide equal to FittingSide.CrosTransmitter, is returned
        /// unchanged.
        /// </summary>
        private FittingSide ConvertSideArgumentForCrosTransmitterSide(FittingSide side)
        {
            if (side == FittingSide.Binaural && CrosTransmitterSide != FittingSide.CrosTransmitter)
            {
                if (CrosTransmitterSide == FittingSide.Left)
                {
                    return FittingSide.Right;
                }
                else if (CrosTransmitterSide == FittingSide.Right)
                {
                    return FittingSide.Left;
                }
            }

            return side;
        }

        /// <summary>
        /// Runs the whole prompt through the application dispatcher's Invoke, which waits for the
        /// result. It can therefore be called off the UI thread and still returns the user's
        /// answer; true means Continue was pressed.
        /// </summary>
        public bool PromptUserToFlattenResponseForTinnitus(FittingSide side, Pair<IEnumerable<int>> affectedPresets)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Recorded before the box opens, so a visit is logged even when the user cancels.
                TrackData.DialogVisited("Tinnitus Response Warning Dialog");

                var continueButton = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Text_Continue);

                var continueProcedure =
                    SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                        ComposeMessage(ConvertSideArgumentForCrosTransmitterSide(side), affectedPresets, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Core_ReserveGain)),
                        string.Empty,
                        continueButton,
                        true,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_LabelCancel),
                        false,
                        icon: CustomMessageBoxIcon.Warning,
                        automationID: "ReserveGainFrequencyResponseTinnitusDialog") == continueButton;

                // Any result other than the Continue caption is recorded as Cancel.
                TrackData.TrackGenericDictionarySingleEntry("Tinnitus Response Warning Dialog", "Tinnitus Response Warning Dialog - User Response", continueProcedure ? "Continue" : "Cancel");

                return continueProcedure;
            });
        }

        /// <summary>
        /// Same dialog and telemetry pattern as the tinnitus prompt, with a different reserve-gain
        /// text and automation ID, but shown on the calling thread without the dispatcher.
        /// </summary>
        public bool PromptUserToFlattenResponseForVolumeControl(FittingSide side, Pair<IEnumerable<int>> affectedPresets)
        {
            TrackData.DialogVisited("Frequency Response Warning Dialog");

            var continueButton = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Text_Continue);

            var continueProcedure =
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    ComposeMessage(ConvertSideArgumentForCrosTransmitterSide(side), affectedPresets, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ReserveGain_Before_FrequencyResponse)),
                    string.Empty,
                    continueButton,
                    true,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_LabelCancel),
                    false,
                    icon: CustomMessageBoxIcon.Warning,
                    automationID: "ReserveGainFrequencyResponseDialog") == continueButton;

            TrackData.TrackGenericDictionarySingleEntry("Frequency Response Warning Dialog", "Frequency Response Warning Dialog - User Response", continueProcedure ? "Continue" : "Cancel");

            return continueProcedure;
        }

        /// <summary>
        /// Builds the prompt text from the side and each side's affected presets, placing
        /// reserveGainOutputString into every template. The Where filters are lazy, so the
        /// visibility checks run only when the lists are materialized below. The filtered sequences
        /// are written back into the affectedPresets pair.
        /// </summary>
        private string ComposeMessage(FittingSide side, Pair<IEnumerable<int>> affectedPresets, string reserveGainOutputString)
        {
            affectedPresets[FittingSide.Right] = affectedPresets.Right?.Where(index => IsPresetVisibleAndEnabled(FittingSide.Right, index));
            affectedPresets[FittingSide.Left] = affectedPresets.Left?.Where(index => IsPresetVisibleAndEnabled(FittingSide.Left, index));

            // A single combined message is used only for Binaural with matching sets. Example:
            // Right {0, 2} and Left {2, 0} match, so the plural memories word and the two-item
            // list naming memories 1 and 3 are used.
            if (side == FittingSide.Binaural && AreTheSamePresetsAffectedOnEachSide(affectedPresets))
            {
                // One side is read because the sets are equal; a null side counts as matching, so
                // the other side is read then.
                List<int> visibleMemories = (affectedPresets.Right ?? affectedPresets.Left).ToList();

                // When filtering leaves no memory, the generic reserve-gain message without a
                // memory list is used.
                if (visibleMemories.Count > 0)
                {
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PromptToFlatten_ReserveGain_AndMemories),
                        visibleMemories.Count > 1 ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Memories) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Memory),
                        GetMemoriesString(visibleMemories, FittingSide.Right),
                        reserveGainOutputString);
                }
                else
                {
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PromptToFlatten_Generic_ReserveGain_Message),
                        reserveGainOutputString);
                }
            }
            else
            {
                // Otherwise each side yielded by SideHelper gets its own sentence, with or without
                // a memory list, and the sentences are joined by single spaces.
                List<string> composedMessages = new List<string>();
                foreach (FittingSide iterationSide in new SideHelper(side).SingleSideIterator)
                {
                    List<int> visibleMemories = affectedPresets[iterationSide].ToList();

                    string composedMessage;

                    if (visibleMemories.Count > 0)
                    {
                        composedMessage = string.Format(
                            CultureInfo.CurrentCulture,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Templates_SideMemoriesReserveGain),
                            iterationSide == FittingSide.Right ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Right) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Left),
                            visibleMemories.Count > 1 ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Memories) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Memory),
                            GetMemoriesString(visibleMemories, iterationSide),
                            reserveGainOutputString);
                    }
                    else
                    {
                        composedMessage = string.Format(
                            CultureInfo.CurrentCulture,
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Templates_SideReserveGain),
                            iterationSide == FittingSide.Right ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Right) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Left),
                            reserveGainOutputString);
                    }

                    composedMessages.Add(composedMessage);
                }

                return string.Join(" ", composedMessages);
            }
        }

        /// <summary>
        /// Fills the count-specific list template with one name per memory. Lists of one to five
        /// are handled; any other count, zero included, throws InvalidOperationException. Both
        /// callers pass only non-empty lists.
        /// </summary>
        private string GetMemoriesString(List<int> visibleMemories, FittingSide side)
        {
            switch (visibleMemories.Count)
            {
                case 1:
                    return GetMemoryString(side, visibleMemories[0]);
                case 2:
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Text_TwoArguments),
                        GetMemoryString(side, visibleMemories[0]),
                        GetMemoryString(side, visibleMemories[1]));
                case 3:
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Text_ThreeArguments),
                        GetMemoryString(side, visibleMemories[0]),
                        GetMemoryString(side, visibleMemories[1]),
                        GetMemoryString(side, visibleMemories[2]));
                case 4:
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Text_FourArguments),
                        GetMemoryString(side, visibleMemories[0]),
                        GetMemoryString(side, visibleMemories[1]),
                        GetMemoryString(side, visibleMemories[2]),
                        GetMemoryString(side, visibleMemories[3]));
                case 5:
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_Text_FiveArguments),
                        GetMemoryString(side, visibleMemories[0]),
                        GetMemoryString(side, visibleMemories[1]),
                        GetMemoryString(side, visibleMemories[2]),
                        GetMemoryString(side, visibleMemories[3]),
                        GetMemoryString(side, visibleMemories[4]));
                default:
                    throw new InvalidOperationException("Unknown number of memories: " + visibleMemories.Count);
            }
        }

        /// <summary>
        /// Auto-streaming presets are named with the instrument's translated streaming synonym;
        /// other presets use the one-based index, so index 0 shows as 1.
        /// </summary>
        private string GetMemoryString(FittingSide side, int presetIndex)
        {
            if (PresetUtils.IsAutoStreamingPreset(_virtualHearingAids[side], presetIndex))
            {
                return _fittingInstruments[side].FittingDataManager.GetWinningTranslatedSynonym(Synonyms.Streaming);
            }
            else
            {
                return (presetIndex + 1).ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Set equality that ignores order and duplicates. A null on one side counts as matching
        /// anything.
        /// </summary>
        private bool AreTheSamePresetsAffectedOnEachSide(Pair<IEnumerable<int>> affectedPresets)
        {
            if (affectedPresets.Right == null || affectedPresets.Left == null)
            {
                return true;
            }

            // Except in both directions. Right {1, 1, 3} against Left {3, 1} leaves nothing either
            // way, so they match; Right {1, 2} against Left {1} leaves 2, so they do not.
            return !affectedPresets.Right.Except(affectedPresets.Left).Any() && !affectedPresets.Left.Except(affectedPresets.Right).Any();
        }

        /// <summary>
        /// A preset counts only when its index is among the side's visible preset indices and
        /// PresetUtils reports it enabled; both checks use the aid captured at construction.
        /// </summary>
        private bool IsPresetVisibleAndEnabled(FittingSide side, int presetIndex)
        {
            IVirtualHearingAid virtualHearingAid = _virtualHearingAids[side];
            return PresetUtils.GetVisiblePresetIndicesForInstrument(virtualHearingAid).Contains(presetIndex)
                && PresetUtils.IsPresetEnabled(virtualHearingAid, presetIndex);
        }
    }
}
