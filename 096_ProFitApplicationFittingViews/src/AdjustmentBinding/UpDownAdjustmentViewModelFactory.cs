/*
 * Builds up/down adjustment view models for a fitting instrument by creating an increment and a
 * decrement command for one adjustment or for several. Whether a position sequence is set decides
 * the command type: without one, the commands use plain stepping, and with one, they use sorted
 * commands that walk that sequence. Composite commands get a transaction delegate that calls
 * CreateBinauralTransaction. That delegate captures the view model, so it can only reach the
 * instance once construction has assigned it. The factory properties are read when a create method
 * runs, so set them beforehand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using PRINOZO.Common.Extensions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Controls.General.WPF;

using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// Creates <see cref="UpDownAdjustmentViewModel{T}"/> objects.
    /// </summary>
    /// <typeparam name="T">The type of the position.</typeparam>
    public class UpDownAdjustmentViewModelFactory<T> : IUpDownAdjustmentViewModelFactory<T>
    {
        /// <inheritdoc/>
        public bool UseTransactionalCommands { get; set; }

        /// <inheritdoc/>
        public CancelPositionChangeFunc<T> CancelPositionChangeFunc { get; set; }

        /// <inheritdoc/>
        public IReadOnlyList<T> PositionSequence { get; set; }

        /// <inheritdoc/>
        public ToolTipTextType ToolTipTextType { get; set; }

        /// <inheritdoc/>
        public virtual IUpDownAdjustmentViewModel CreateUpDownAdjustmentViewModel(IFittingInstrument fittingInstrument, AdjustmentInfo<T> adjustmentInfo, string toolTipBase, Func<string> toolTipBaseProvider)
        {
            // Both arguments are checked before any command is built, because adjustmentInfo is
            // dereferenced on the next line and fittingInstrument is used throughout.
            fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
            adjustmentInfo.ThrowIfNull(nameof(adjustmentInfo));
            // The preset environments adjustment is fetched only when the info tracks presets.
            // Otherwise null goes to both commands and the view model.
            var presetEnvironmentAdjustment = adjustmentInfo.TracksPresetEnabled ? fittingInstrument.VirtualHearingAid.GetEnvironmentsAdjustment(adjustmentInfo.PresetIndex) : null;
            // This is declared as null here so that the lambdas below capture the variable rather
            // than a value. When a command later runs, the closure sees the instance assigned
            // during construction.
            UpDownAdjustmentViewModel<T> upDownViewModel = null;
            ICommand incrementCommand, decrementCommand;
            // With transactional commands, each direction becomes a one-element composite whose
            // execution is wrapped in a binaural transaction. Without them, the raw commands are
            // used directly and no transaction is created.
            if (UseTransactionalCommands)
            {
                var incommands = new List<ICommand> { (ICommand)IncrementCommandCreator(adjustmentInfo, presetEnvironmentAdjustment, PositionSequence, CancelPositionChangeFunc) };
                // The true flag marks the increment direction, so CreateBinauralTransaction reads
                // its tooltip from the increment command.
                incrementCommand = CreateCompositeCommand(incommands, createCommandTransaction: (bool suppressGraphUpdates) => CreateBinauralTransaction(suppressGraphUpdates, upDownViewModel, fittingInstrument, true));
                var decommands = new List<ICommand> { (ICommand)DecrementCommandCreator(adjustmentInfo, presetEnvironmentAdjustment, PositionSequence, CancelPositionChangeFunc) };
                decrementCommand = CreateCompositeCommand(decommands, createCommandTransaction: (bool suppressGraphUpdates) => CreateBinauralTransaction(suppressGraphUpdates, upDownViewModel, fittingInstrument, false));
            }
            else
            {
                incrementCommand = IncrementCommandCreator(adjustmentInfo, presetEnvironmentAdjustment, PositionSequence, CancelPositionChangeFunc);
                decrementCommand = DecrementCommandCreator(adjustmentInfo, presetEnvironmentAdjustment, PositionSequence, CancelPositionChangeFunc);
            }
            // The single info is wrapped in a one-element list, so this view model has the same
            // shape as one built by the multi-adjustment overload.
            upDownViewModel = new UpDownAdjustmentViewModel<T>(
                fittingInstrument.Side,
                new List<AdjustmentInfo<T>> { adjustmentInfo },
                incrementCommand,
                decrementCommand,
                toolTipBase,
                toolTipBaseProvider,
                presetEnvironmentAdjustment);
            // The tooltip type is copied once, so later changes to the factory property do not
            // affect view models already created.
            upDownViewModel.ToolTipTextType = ToolTipTextType;
            return upDownViewModel;
        }

        /// <inheritdoc/>
        public virtual IUpDownAdjustmentViewModel CreateUpDownAdjustmentViewModel(IFittingInstrument fittingInstrument, IReadOnlyList<AdjustmentInfo<T>> adjustmentInfos, string toolTipBase, Func<string> toolTipBaseProvider, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
        {
            // Elements are not null-checked. An empty list gives composite commands with no
            // children.
            fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
            adjustmentInfos.ThrowIfNull(nameof(adjustmentInfos));
            var incommands = new List<ICommand>();
            var decommands = new List<ICommand>();
            // Each info adds one increment and one decrement command, in the same order in both
            // lists. All of them share the caller's preset adjustment rather than one derived per
            // info. For example, three infos give composites holding three commands each.
            foreach (var adjustmentInfo in adjustmentInfos)
            {
                incommands.Add(IncrementCommandCreator(adjustmentInfo, presetEnvironmentAdjustment, PositionSequence, CancelPositionChangeFunc));
                decommands.Add(DecrementCommandCreator(adjustmentInfo, presetEnvironmentAdjustment, PositionSequence, CancelPositionChangeFunc));
            }
            // Unlike the single-info overload, this always builds composites, whatever
            // UseTransactionalCommands says. The transaction starts as null and is assigned after
            // the view model exists.
            var incrementCommand = CreateCompositeCommand(incommands, null);
            var decrementCommand = CreateCompositeCommand(decommands, null);
            var upDownViewModel = new UpDownAdjustmentViewModel<T>(
                fittingInstrument.Side,
                adjustmentInfos,
                incrementCommand,
                decrementCommand,
                toolTipBase,
                toolTipBaseProvider,
                presetEnvironmentAdjustment);
            upDownViewModel.ToolTipTextType = ToolTipTextType;
            // these CreateCommandTransaction properties are set at the end
            // because otherwise I can't get the upDownViewModel into the
            // lambda, so I can't pass it to CreateBinauralTransaction
            incrementCommand.CommandTransaction = (bool suppressGraphUpdates) =>
                CreateBinauralTransaction(suppressGraphUpdates, upDownViewModel, fittingInstrument, true);
            // The false flag selects the decrement command's tooltip for the transaction.
            decrementCommand.CommandTransaction = (bool suppressGraphUpdates) =>
                CreateBinauralTransaction(suppressGraphUpdates, upDownViewModel, fittingInstrument, false);
            return upDownViewModel;
        }

        /// <inheritdoc/>
        public LeftRightCombinedUpDownAdjustmentViewModel CreateLeftRightCombinedUpDownAdjustmentViewModel(IEventTransactionManager eventTransactionManager, Pair<IUpDownAdjustmentViewModel> adjustmentViewModels)
        {
            // The factory's own CreateCompositeCommand is passed as the creator, so the combined
            // left/right model builds its composites through this factory, including any subclass
            // override.
            return new LeftRightCombinedUpDownAdjustmentViewModel(eventTransactionManager, adjustmentViewModels, new CompositeCommandCreator(CreateCompositeCommand));
        }

        /// <summary>
        /// Creates an increment command for the specified <see cref="AdjustmentInfo{T}"/>.
        /// </summary>
        /// <param name="adjustmentInfo">The <see cref="AdjustmentInfo{T}"/>.</param>
        /// <param name="preset">The <see cref="IAdjustment{EnvironmentName}"/> of presets, if preset filtering is applicable.</param>
        /// <param name="positionSequence">The optional <see cref="Position{T}"/> sequence for enumerating through non-continuous or custom enumerations of <typeparamref name="T"/>.</param>
        /// <param name="cancelPositionChange">A <see cref="CancelPositionChangeFunc{T}"/> delegate.</param>
        /// <returns>An <see cref="AdjustmentIncrementCommand{T}"/>.</returns>
        protected virtual AdjustmentIncrementCommand<T> IncrementCommandCreator(AdjustmentInfo<T> adjustmentInfo, IAdjustment<EnvironmentName> preset, IReadOnlyList<T> positionSequence, CancelPositionChangeFunc<T> cancelPositionChange = null)
        {
            // A null sequence gives continuous stepping. A non-null sequence gives a sorted
            // command that moves through the given list. The declared return type is the base
            // class, so the sorted variant is returned as that.
            return positionSequence == null ? new AdjustmentIncrementCommand<T>(adjustmentInfo, preset, cancelPositionChange) : new SortedAdjustmentIncrementCommand<T>(adjustmentInfo, positionSequence, preset, cancelPositionChange);
        }

        /// <summary>
        /// Creates an decrement command for the specified <see cref="AdjustmentInfo{T}"/>.
        /// </summary>
        /// <param name="adjustmentInfo">The <see cref="AdjustmentInfo{T}"/>.</param>
        /// <param name="preset">The <see cref="IAdjustment{EnvironmentName}"/> of presets, if preset filtering is applicable.</param>
        /// <param name="positionSequence">The optional <see cref="Position{T}"/> sequence for enumerating through non-continuous or custom enumerations of <typeparamref name="T"/>.</param>
        /// <param name="cancelPositionChange">A <see cref="CancelPositionChangeFunc{T}"/> delegate.</param>
        /// <returns>An <see cref="AdjustmentDecrementCommand{T}"/>.</returns>
        protected virtual AdjustmentDecrementCommand<T> DecrementCommandCreator(AdjustmentInfo<T> adjustmentInfo, IAdjustment<EnvironmentName> preset, IReadOnlyList<T> positionSequence, CancelPositionChangeFunc<T> cancelPositionChange = null)
        {
            // This mirrors the increment creator: the sequence decides between plain and sorted
            // decrement commands.
            return positionSequence == null ? new AdjustmentDecrementCommand<T>(adjustmentInfo, preset, cancelPositionChange) : new SortedAdjustmentDecrementCommand<T>(adjustmentInfo, positionSequence, preset, cancelPositionChange);
        }

        /// <summary>
        /// Creates a <see cref="CompositeCommand"/> instance.
        /// </summary>
        /// <param name="commands">The sequence of <see cref="ICommand"/> objects that this <see cref="CompositeCommand"/> should execute.</param>
        /// <param name="createCommandTransaction">An optional <see cref="CreateCommandTransaction"/> that creates an <see cref="IDisposable"/> for command execution.</param>
        /// <returns>A <see cref="CompositeCommand"/>.</returns>
        protected virtual CompositeCommand CreateCompositeCommand(IEnumerable<ICommand> commands, CreateCommandTransaction createCommandTransaction = null)
        {
            // This is a virtual hook, so subclasses can change how every composite in this factory
            // is built. A null transaction delegate is passed through unchanged.
            return new CompositeCommand(commands, createCommandTransaction);
        }

        /// <summary>
        /// This returns the disposable that spans one composite command execution. The direction
        /// flag chooses which command's tooltip labels it.
        /// </summary>
        private IDisposable CreateBinauralTransaction(bool suppressGraphUpdates, IUpDownAdjustmentViewModel upDownAdjustmentViewModel, IFittingInstrument fittingInstrument, bool increment)
        {
            // If the view model is still null, or the tooltip is not a string, the tooltip becomes
            // null rather than throwing.
            var tooltip = (increment ? upDownAdjustmentViewModel?.IncrementCommand.ToolTip : upDownAdjustmentViewModel?.DecrementCommand.ToolTip) as string;
            // When graph updates are suppressed, the transaction is an instrument event
            // transaction with a session-notes context for this side. Otherwise it is a plain undo
            // transaction labelled by the tooltip.
            if (suppressGraphUpdates)
            {
                // If the view model does not implement ISessionNotesProvider, the as cast passes
                // null as the provider.
                var eventTransactionContext = SessionNotesEventTransactionContextFactory.CreateMonauralEventTransactionContext(upDownAdjustmentViewModel as ISessionNotesProvider, fittingInstrument.Side, increment, tooltip);
                return fittingInstrument.CreateEventTransaction(eventTransactionContext);
            }
            return new UndoTransaction(tooltip);
        }
    }
}
