/*
 * Builds the IEventTransactionContext that goes with a change to an adjustment. Each method
 * chooses between TransactionType.All, which carries a session-notes context, and
 * TransactionType.AllExceptSessionNotes, which carries only the undo text. The Create methods
 * record the change before it is applied, taking before/after text from the adjustment or from the
 * providers. The Update methods run after the change, rebuild the session-notes context from
 * position strings captured beforehand and the providers' current state, and write it into an
 * existing transaction context. Each monaural method wraps its single provider in a Pair and calls
 * its binaural counterpart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Resources;

using FittingSide = ProFit.Framework.Components.FittingSide;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    #region Session Notes Event Transaction Context Factory

    public static class SessionNotesEventTransactionContextFactory
    {
        /// <summary>
        /// A session-notes context is attached only when details is a
        /// BeforeAfterSessionNotesAdjustmentDetails; any other details yields a transaction without
        /// session notes. The side argument is passed through to the context as given, not derived
        /// from which sides were filled in.
        /// </summary>
        public static IEventTransactionContext CreateEventTransactionContext<T>(
            ISessionNotesAdjustmentDetails details,
            IReadOnlyPair<PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<T>> adjustments,
            T position,
            FittingSide side,
            string undoText,
            ISessionNotesPositionChangeProvider<T> positionChangeProvider = null,
            Guid? undoSynchronizationIdOverride = null)
        {
            IEventTransactionContext transactionContext = null;
            var localizedAdjustmentChange = new Pair<(string, string)>();
            var normalizedAdjustmentChange = new Pair<(string, string)>();
            var adjustmentHashCodes = new Pair<List<int>>();

            adjustments.ForEachSide((adjustment, _side) =>
            {
                // Disabled adjustments leave their side with no entry in any of the three pairs.
                if (!adjustment.Enabled) return;

                // Without a provider, the target position must exist in the adjustment's position
                // map and be enabled. With a provider, no such check is made.
                if (positionChangeProvider == null)
                {
                    // normal position change
                    if (!adjustment.PositionMap.TryGetPositionItem(position, out var positionItem) ||
                        !positionItem.Enabled)
                    {
                        return;
                    }
                }

                // position change
                localizedAdjustmentChange[_side] = positionChangeProvider != null
                    ? positionChangeProvider.GetPositionChange(position, _side, false)
                    : (adjustment.GetCatLabelForPosition(adjustment.Position), adjustment.GetCatLabelForPosition(position));

                // Without a provider, the before text is the label of the adjustment's current
                // Position and the after text is the label of the requested position, because the
                // adjustment has not moved yet.
                normalizedAdjustmentChange[_side] = positionChangeProvider != null
                    ? positionChangeProvider.GetPositionChange(position, _side, true)
                    : (adjustment.GetNormalizedCatLabelForPosition(adjustment.Position), adjustment.GetNormalizedCatLabelForPosition(position));

                // Each side's hash-code list holds exactly one entry, the hash code of that side's
                // adjustment object.
                adjustmentHashCodes[_side] = new[] { adjustment.GetHashCode() }.ToList();
            });

            // The context is created even when every side was skipped above, in which case its
            // pairs are empty.
            if (details is BeforeAfterSessionNotesAdjustmentDetails beforeAfterDetails)
            {
                var beforeAfterContext = new BeforeAfterSessionNotesAdjustmentContext(beforeAfterDetails, side, adjustmentHashCodes, localizedAdjustmentChange, normalizedAdjustmentChange);

                // The override replaces the synchronization id after construction, so this
                // transaction can join an existing undo step.
                if (undoSynchronizationIdOverride.HasValue)
                {
                    beforeAfterContext.UndoSynchronizationId = undoSynchronizationIdOverride.Value;
                }

                transactionContext = new EventTransactionContext(TransactionType.All)
                {
                    SessionNotesAdjustmentContext = beforeAfterContext,
                    UndoText = undoText
                };
            }

            // Reached when details is not before/after type, so the transaction excludes session
            // notes.
            return transactionContext ?? new EventTransactionContext(TransactionType.AllExceptSessionNotes)
            {
                UndoText = undoText
            };
        }

        /// <summary>
        /// Puts the single provider under the given side, so the binaural method sees only that
        /// side.
        /// </summary>
        public static IEventTransactionContext CreateMonauralEventTransactionContext(ISessionNotesProvider provider, Side side, bool increment, string undoText)
        {
            return CreateBinauralEventTransactionContext(new Pair<ISessionNotesProvider> { [side] = provider }, increment, undoText);
        }

        /// <summary>
        /// Each provider reports its own before/after text for a one-step move in the increment
        /// direction. The context type follows the details type, and the context side is taken from
        /// providers.SupportedSide.
        /// </summary>
        public static IEventTransactionContext CreateBinauralEventTransactionContext(IReadOnlyPair<ISessionNotesProvider> providers, bool increment, string undoText)
        {
            IEventTransactionContext transactionContext = null;
            SessionNotesAdjustmentDetails sessionNotesDetails = null;
            var localizedAdjustmentChange = new Pair<(string, string)>();
            var normalizedAdjustmentChange = new Pair<(string, string)>();
            var adjustmentHashCodes = new Pair<List<int>>();

            providers.ForEachSide((provider, side) =>
            {
                // Details come from the first visited provider with non-null details; later
                // providers' details are not compared against it.
                if (sessionNotesDetails == null)
                {
                    sessionNotesDetails = provider.SessionNotesDetails;
                }

                // Name overrides are written into each provider's own SessionNotesDetails object,
                // changing it for every holder of that object, not just this transaction.
                if (sessionNotesDetails != null && !string.IsNullOrWhiteSpace(provider.LocalizedAdjustmentNameOverride))
                {
                    provider.SessionNotesDetails.LocalizedAdjustmentName = provider.LocalizedAdjustmentNameOverride;
                }
                if (sessionNotesDetails != null && !string.IsNullOrWhiteSpace(provider.NormalizedAdjustmentNameOverride))
                {
                    provider.SessionNotesDetails.NormalizedAdjustmentName = provider.NormalizedAdjustmentNameOverride;
                }

                localizedAdjustmentChange[side] = provider.GetPositionChange(increment, false);
                normalizedAdjustmentChange[side] = provider.GetPositionChange(increment, true);
                adjustmentHashCodes[side] = provider.GetAdjustmentHashCodes();
            });

            // For up/down details, only the direction chosen from increment is recorded; the
            // before/after strings collected above are not used on this branch.
            if (sessionNotesDetails is UpDownSessionNotesAdjustmentDetails upDownDetails)
            {
                transactionContext = new EventTransactionContext(TransactionType.All)
                {
                    SessionNotesAdjustmentContext = new UpDownSessionNotesAdjustmentContext(
                        upDownDetails,
                        providers.SupportedSide,
                        adjustmentHashCodes,
                        increment ? UpDownSessionAdjustmentType.Up : UpDownSessionAdjustmentType.Down),
                    UndoText = undoText
                };
            }
            else if (sessionNotesDetails is BeforeAfterSessionNotesAdjustmentDetails beforeAfterDetails)
            {
                transactionContext = new EventTransactionContext(TransactionType.All)
                {
                    SessionNotesAdjustmentContext = new BeforeAfterSessionNotesAdjustmentContext(
                        beforeAfterDetails,
                        providers.SupportedSide,
                        adjustmentHashCodes,
                        localizedAdjustmentChange,
                        normalizedAdjustmentChange),
                    UndoText = undoText
                };
            }

            // A null or unrecognized details type gives a transaction without session notes.
            return transactionContext ?? new EventTransactionContext(TransactionType.AllExceptSessionNotes)
            {
                UndoText = undoText
            };
        }

        /// <summary>
        /// Wraps each per-side argument in a Pair under the given side, and turns the side into a
        /// SideHelper that reports it as the side that changed.
        /// </summary>
        public static void UpdateMonauralEventTransactionContext(
            IEventTransactionContext transactionContext,
            ISessionNotesProvider provider,
            string initialLocalizedPositionString,
            string initialNormalizedPositionString,
            List<int> initialPositionIndices,
            UpDownSessionAdjustmentType upDownSessionAdjustmentType,
            Side side,
            string undoText)
        {
            UpdateBinauralEventTransactionContext(
                transactionContext,
                new Pair<ISessionNotesProvider> { [side] = provider },
                new Pair<string> { [side] = initialLocalizedPositionString },
                new Pair<string> { [side] = initialNormalizedPositionString },
                new Pair<List<int>> { [side] = initialPositionIndices },
                upDownSessionAdjustmentType,
                new SideHelper(SideConversions.ToFittingSide(side)),
                undoText);
        }

        /// <summary>
        /// Callers capture position strings and indices before the change and call this afterwards.
        /// The new session-notes context replaces transactionContext.SessionNotesAdjustmentContext,
        /// and undoText is always written, except on the early return.
        /// </summary>
        public static void UpdateBinauralEventTransactionContext(
            IEventTransactionContext transactionContext,
            IReadOnlyPair<ISessionNotesProvider> providers,
            IReadOnlyPair<string> initialLocalizedPositionStrings,
            IReadOnlyPair<string> initialNormalizedPositionStrings,
            IReadOnlyPair<List<int>> initialPositionIndices,
            UpDownSessionAdjustmentType upDownSessionAdjustmentType,
            SideHelper sideThatChanged,
            string undoText)
        {
            // With no changed side, the transaction is left untouched, including its existing undo
            // text.
            if (sideThatChanged.IsNone)
            {
                return;
            }

            SessionNotesAdjustmentDetails sessionNotesDetails = null;
            var localizedAdjustmentChange = new Pair<(string, string)>();
            var normalizedAdjustmentChange = new Pair<(string, string)>();
            var adjustmentHashCodes = new Pair<List<int>>();
            var newPositionIndices = new Pair<List<int>>();

            // Only providers visible from the changed side are read, so an unchanged ear
            // contributes no entry.
            providers.ViewFrom(sideThatChanged.Side).ForEachSide((provider, side) =>
            {
                if (sessionNotesDetails == null)
                {
                    sessionNotesDetails = provider.SessionNotesDetails;
                }

                if (sessionNotesDetails != null && !string.IsNullOrWhiteSpace(provider.LocalizedAdjustmentNameOverride))
                {
                    provider.SessionNotesDetails.LocalizedAdjustmentName = provider.LocalizedAdjustmentNameOverride;
                }
                if (sessionNotesDetails != null && !string.IsNullOrWhiteSpace(provider.NormalizedAdjustmentNameOverride))
                {
                    provider.SessionNotesDetails.NormalizedAdjustmentName = provider.NormalizedAdjustmentNameOverride;
                }

                // The before text is the string captured before the change and the after text is
                // the provider's current string, so this reflects the move that actually happened.
                localizedAdjustmentChange[side] = (initialLocalizedPositionStrings[side], provider.GetCurrentPositionString(false));
                normalizedAdjustmentChange[side] = (initialNormalizedPositionStrings[side], provider.GetCurrentPositionString(true));
                adjustmentHashCodes[side] = provider.GetAdjustmentHashCodes();
                newPositionIndices[side] = provider.GetCurrentPositionIndices();
            });

            if (sessionNotesDetails is UpDownSessionNotesAdjustmentDetails upDownDetails)
            {
                // Returns the rounded mean of the non-zero absolute differences between paired
                // indices, or null when the lists differ in length or nothing moved. Declared
                // static, so it cannot capture the surrounding locals.
                static int? getIndicesAverage(IEnumerable<int> a, IEnumerable<int> b)
                {
                    int? difference = null;

                    if (a.Count() == b.Count())
                    {
                        // Zero differences are dropped so unchanged indices do not pull the
                        // average down. Example: [3,5,7] to [4,5,9] gives 1,0,2, of which 1 and 2
                        // are kept.
                        var adjustmentIndexDifferences = a.Zip(b, (aa, bb) => Math.Abs(aa - bb)).Where(x => x != 0);

                        if (adjustmentIndexDifferences.Any())
                        {
                            // Math.Round defaults to rounding halves to even, so the 1.5 from the
                            // example becomes 2, while a 2.5 would also become 2.
                            difference = (int)Math.Round(adjustmentIndexDifferences.Average());
                        }
                    }

                    return difference;
                }

                // Indices from all changed sides are flattened into one sequence each, so a
                // binaural change averages across both ears together.
                var difference = getIndicesAverage(initialPositionIndices.ViewFrom(sideThatChanged.Side).SelectMany(x => x), newPositionIndices.ViewFrom(sideThatChanged.Side).SelectMany(x => x));

                // When no step count is found, no up/down context is written and any context
                // already on the transaction stays in place.
                if (difference != null && difference != 0)
                {
                    transactionContext.SessionNotesAdjustmentContext = new UpDownSessionNotesAdjustmentContext(
                        upDownDetails,
                        sideThatChanged.Side,
                        adjustmentHashCodes,
                        upDownSessionAdjustmentType,
                        difference.Value);
                }
            }
            else if (sessionNotesDetails is BeforeAfterSessionNotesAdjustmentDetails beforeAfterDetails)
            {
                // Unlike the up/down branch, a before/after context is always written, even if the
                // strings did not change.
                transactionContext.SessionNotesAdjustmentContext = new BeforeAfterSessionNotesAdjustmentContext(beforeAfterDetails, sideThatChanged.Side, adjustmentHashCodes, localizedAdjustmentChange, normalizedAdjustmentChange);
            }

            transactionContext.UndoText = undoText;
        }
    }

    #endregion Session Notes Event Transaction Context Factory

}
