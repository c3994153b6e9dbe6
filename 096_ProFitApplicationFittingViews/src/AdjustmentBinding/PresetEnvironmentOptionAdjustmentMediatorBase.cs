/*
 * Base for mediators that select a preset's environment for one or both ears. SetSelected logs the
 * change, shows a wait cursor and opens an event transaction, then calls the subclass's
 * SetSelectedEnvironment while both are active. The transaction covers both ears only when
 * binaural application is on and the environment-dependent hook agrees; otherwise it covers the
 * requested side alone. GetMediatedNameFromOptionAdjustment builds display names from the per-ear
 * FittingInstruments and ParentPresetIndexes pairs. The first choice shows "right/left" when the
 * ears' positions differ, and a choice that is the ear's current transmitter environment is marked
 * when named.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public abstract class PresetEnvironmentOptionAdjustmentMediatorBase : OptionAdjustmentMediator<EnvironmentName>
    {
        /// <summary>
        /// May be null, in which case GetService returns null for every type.
        /// </summary>
        private readonly IServiceProvider _ServiceProvider;

        public PresetEnvironmentOptionAdjustmentMediatorBase(
            Func<bool> applyChangesBinaurally,
            IReadOnlyPair<IFittingInstrument> fittingInstruments,
            Pair<AdjustmentInfo<EnvironmentName>> mediatedAdjustmentInfos,
            Pair<int?> parentPresetIndexes,
            IEventTransactionManager eventTransactionManager,
            IServiceProvider serviceProvider,
            CancelPositionChangeFunc<EnvironmentName> cancelPositionChangeFunc = null
        ) : base(
            applyChangesBinaurally,
            mediatedAdjustmentInfos,
            eventTransactionManager,
            cancelPositionChangeFunc
        )
        {
            FittingInstruments = fittingInstruments;
            ParentPresetIndexes = parentPresetIndexes;
            _ServiceProvider = serviceProvider;
            // Names are mediated from the start; setting IsNameMediated to false makes
            // GetMediatedNameFromOptionAdjustment return the base class's names.
            IsNameMediated = true;
        }

        protected IReadOnlyPair<IFittingInstrument> FittingInstruments
        {
            get;
        }

        /// <summary>
        /// Code below reads .Value on these entries, so an ear that is used must have an index set.
        /// </summary>
        protected IReadOnlyPair<int?> ParentPresetIndexes
        {
            get;
        }

        /// <summary>
        /// Subclasses return false to keep a transaction one-sided for a given side and position
        /// even when binaural application is on; the default never narrows it.
        /// </summary>
        protected virtual bool EnvironmentDependentApplyChangesBinaurally(FittingSide side, EnvironmentName position) => true;

        internal bool IsNameMediated { get; set; }

        /// <summary>
        /// Gets a single service of type from ServiceProvider
        /// </summary>
        /// <typeparam name="TSvc">Type to retrieve</typeparam>
        /// <returns>Unique service object of type TSvc or null if there is none.</returns>
        public TSvc GetService<TSvc>() where TSvc : class
        {
            if (_ServiceProvider == null) return null;
            // The as cast yields null when the object returned is not a TSvc.
            return _ServiceProvider.GetService(typeof(TSvc)) as TSvc;
        }

        /// <summary>
        /// Called only from SetSelected, while the wait cursor and the transaction are open;
        /// implementations perform the actual change.
        /// </summary>
        protected abstract void SetSelectedEnvironment(FittingSide initiatedSide, EnvironmentName position);

        internal override void SetSelected(FittingSide side, EnvironmentName position)
        {
            // The logged number is the preset index plus one, so index 0 logs as "Environment
            // (1)".
            var forceMonauralSide = side.ForceMonaural();
            BasicLogManager.GetLogger(GetType()).Info(FormattableString
                .Invariant($"Environment ({ParentPresetIndexes[forceMonauralSide].Value + 1}) --> {position}")
                .MakeSummaryString());
            // The usings are disposed in reverse order, the transaction first and then the cursor,
            // even if SetSelectedEnvironment throws.
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            using (var t = CreateBinauralEventTransaction(position, side))
            {
                this.SetSelectedEnvironment(side, position);
            }
        }

        internal virtual IDisposable CreateBinauralEventTransaction(
            EnvironmentName position,
            FittingSide side,
            string undoTextOverride = null,
            Guid? undoSynchronizationIdOverride = null)
        {
            // Example: binaural application on and the hook returning true give Binaural; if
            // either is false, a Left request stays Left.
            var transactionSide = this.ApplyChangesBinaurally() &&
                                  this.EnvironmentDependentApplyChangesBinaurally(side, position)
                ? FittingSide.Binaural
                : side;

            // The session-notes context takes the first preset index seen from the transaction
            // side, the option adjustments seen from that side, the new position and the undo
            // text. That text is the translated "Adjustment_Environment" string unless
            // undoTextOverride is given.
            var environmentAdjustmentEventTransactionContext = SessionNotesEventTransactionContextFactory
            .CreateEventTransactionContext(
                SessionNotesAdjustmentDetailsFactory
                    .CreateSessionNotesAdjustmentDetails(
                        SessionNotesAdjustment.EnvironmentAdjustment,
                        this.ParentPresetIndexes.ViewFrom(transactionSide).FirstOrDefault().Value),
                this.OptionAdjustments.ViewFrom(transactionSide),
                position,
                transactionSide,
                undoTextOverride ?? UITranslator.GetString(ProFitStringKeys.Adjustment_Environment),
                null,
                undoSynchronizationIdOverride);

            // Returned still open; the caller owns it and ends the transaction by disposing it, as
            // SetSelected does.
            return this._eventTransactionManager.CreateBinauralEventTransaction(
                environmentAdjustmentEventTransactionContext);
        }

        internal override string GetMediatedNameFromOptionAdjustment(FittingSide side, int i)
        {
            if (!IsNameMediated) return base.GetMediatedNameFromOptionAdjustment(side, i);

            // A Binaural request takes the combined-name path even when binaural application is
            // off.
            bool applyBinaurallyWithEnvironmentDependency = side == FittingSide.Binaural;

            // Return the binaural left/right option from the Preset Name Mediator, Utils
            if ((ApplyChangesBinaurally() || applyBinaurallyWithEnvironmentDependency) && i == 0)
            {
                // Get Preset names for left and right Preset indexes
                IPair<IVirtualHearingAid> virtualHearingAids =
                    FittingInstruments.Convert(f => f.VirtualHearingAid);

                // SelectedChoice?.Position gives null for a view model with no selected choice.
                IPair<EnvironmentName> positions = AdjustmentViewModels.Convert(f => f.SelectedChoice?.Position);

                // A "right/left" name is built only when both ears are present and their positions
                // differ, for example two different environments giving "RightName/LeftName";
                // equal positions fall through to the single-ear name.
                if (positions.SupportedSide == FittingSide.Binaural && !positions.Right.Equals(positions.Left))
                {
                    // If we are in a binaural mode with differing names, return both side names in the same string
                    return string.Format(CultureInfo.CurrentCulture,
                        "{0}/{1}",
                        PresetUtils.GetLocalizedName(
                            positions.Right,
                            virtualHearingAids.Right,
                            ParentPresetIndexes[Side.Right].Value),
                        PresetUtils.GetLocalizedName(
                            positions.Left,
                            virtualHearingAids.Left,
                            ParentPresetIndexes[Side.Left].Value));
                }
            }

            // Return just the left/right preset name
            var forceMonauralSide = side.ForceMonaural();
            // False for a Binaural side, so names built here for a binaural request are never
            // marked as transmitting.
            bool sendSignalEnvironment = IsThisSideSendSignalEnvironment(side);

            IAdjustment<EnvironmentName> adjustment = OptionAdjustments[forceMonauralSide];
            // An ear with no adjustment gets an empty name instead of a lookup.
            if (adjustment == null) return String.Empty;
            // The final argument is true only for the choice at index i that equals the ear's
            // current position, and only when that ear is sending; every other choice is named
            // plainly.
            return PresetUtils.GetLocalizedName(
                adjustment.PositionMap.OrderedPositions[i],
                FittingInstruments[forceMonauralSide].VirtualHearingAid,
                ParentPresetIndexes[forceMonauralSide].Value,
                sendSignalEnvironment && adjustment.Position == adjustment.PositionMap.OrderedPositions[i]);
        }

        private bool IsThisSideSendSignalEnvironment(FittingSide side)
        {
            // A binaural request never counts as a send-signal environment.
            if (side == FittingSide.Binaural) return false;

            // NOTE: a binaural environment adjustment will see a selected send signal in either ear
            if (OptionAdjustments[side] == null ||
                OptionAdjustments[side].Position?.IsTransmitterEnvironment != true) return false;

            // A missing preset or streaming mode makes the left side null, which does not equal
            // Transmitter, so the result is false.
            bool sendSignalEnvironment = PresetUtils.GetAudioInputFeaturePreset(
                    FittingInstruments[side.ToSide()].VirtualHearingAid,
                    ParentPresetIndexes[side.ToSide()].Value)
                ?.Ear2EarPhoneStreamingMode?.Position == PhoneStreamingMode.Transmitter;
            return sendSignalEnvironment;
        }
    }
}
