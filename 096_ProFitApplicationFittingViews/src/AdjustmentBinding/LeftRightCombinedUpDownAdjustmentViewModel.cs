/*
 * Couples a left and a right up/down view model so a single increment or decrement acts on both
 * sides. Each command is a composite of the sides' basic commands and runs inside a transaction
 * from CreateBinauralTransaction, with the current tooltip as undo text. The instance is also its
 * own adjustment sequence: BeginAdjustmentSequence opens a binaural event transaction and records
 * each side's starting position. EndAdjustmentSequence then works out which sides changed, updates
 * the session-notes context and disposes the transaction, so Begin must come before End.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AdjustmentChange = ProFit.Controls.General.WPF.AdjustmentChange;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// ViewModel used to synchronize two adjustments. Used to combine the up/down adjustments on left and right sides
	/// </summary>
	public class LeftRightCombinedUpDownAdjustmentViewModel : IUpDownAdjustmentViewModel, IAdjustmentSequence
	{
		private string _undoText = string.Empty;
		private readonly IEventTransactionManager _eventTransactionManager;
		private readonly Pair<IUpDownAdjustmentViewModel> _upDownAdjustmentViewModels;
		/// <summary>
		/// Resolved once at construction through the application controller singleton; it is used
		/// only for adjustment sequences.
		/// </summary>
		private readonly Application.FittingLogicCore.FittingDataManager _fittingDataManager =
			((Controller<FittingModel>)AppController.Instance.SessionController.FittingController).Model.FittingDataManager;
		/// <summary>
		/// Set in BeginAdjustmentSequence and cleared in EndAdjustmentSequence.
		/// </summary>
		private IEventTransactionContext _transactionContext;
		private IDisposable _transactionDisposable;
		/// <summary>
		/// Starting snapshots per side, compared with the current state when the sequence ends.
		/// </summary>
		private Pair<string> _initialLocalizedPositions;
		private Pair<string> _initialNormalizedPositions;
		private Pair<List<int>> _initialPositionIndices;

		private static CompositeCommand CompositeCommandCreator(IEnumerable<ICommand> commands, CreateCommandTransaction createCommandTransaction = null)
		{
			return new CompositeCommand(commands, createCommandTransaction);
		}

        /// <summary>
        /// Constructor builds the composite commands used in the event handlers
        /// </summary>
        /// <param name="adjustmentVMs">Left and right adjust ViewModels</param>
        public LeftRightCombinedUpDownAdjustmentViewModel(IEventTransactionManager eventTransactionManager, Pair<IUpDownAdjustmentViewModel> adjustmentVMs) : this(eventTransactionManager, adjustmentVMs, CompositeCommandCreator)
		{
		}

		public LeftRightCombinedUpDownAdjustmentViewModel(IEventTransactionManager eventTransactionManager, Pair<IUpDownAdjustmentViewModel> adjustmentVMs,
			CompositeCommandCreator compositeCommandCreator = null)
		{
			_eventTransactionManager = eventTransactionManager;
			_upDownAdjustmentViewModels = adjustmentVMs;
			// A null creator falls back to the default, which builds a plain CompositeCommand.
			compositeCommandCreator = compositeCommandCreator ?? CompositeCommandCreator;

			// The composite runs both sides' basic commands; the direction-specific factory gives
			// the transaction its undo text and increment flag.
			DecrementCommand = new PreviewableCommand
			{
				BasicCommand =
					compositeCommandCreator(adjustmentVMs.Select(c => c.DecrementCommand.BasicCommand), CreateBinauralDecrementTransaction),
			};

			IncrementCommand = new PreviewableCommand
			{
				BasicCommand =
					compositeCommandCreator(adjustmentVMs.Select(c => c.IncrementCommand.BasicCommand), CreateBinauralIncrementTransaction),
			};

			// Must run after both commands exist, because it writes their ToolTip properties.
			UpdateTooltips();
		}

		/// <summary>
		/// Updates the tooltip for both the increment and decrement commands
		/// </summary>
		public void UpdateTooltips()
		{
			// Both tooltips come from the first view model the pair enumerates, asked with
			// FittingSide.None, so they carry no side suffix.
			IncrementCommand.ToolTip = _upDownAdjustmentViewModels.First().GetIncrementTooltip(FittingSide.None);
			DecrementCommand.ToolTip = _upDownAdjustmentViewModels.First().GetDecrementTooltip(FittingSide.None);
		}

		private IDisposable CreateBinauralIncrementTransaction(bool suppressGraphUpdates)
		{
			return CreateBinauralTransaction(suppressGraphUpdates, (string)IncrementCommand.ToolTip, true);
		}

		private IDisposable CreateBinauralDecrementTransaction(bool suppressGraphUpdates)
		{
			return CreateBinauralTransaction(suppressGraphUpdates, (string)DecrementCommand.ToolTip, false);
		}

		private IDisposable CreateBinauralTransaction(bool suppressGraphUpdates, string undoText, bool increment)
		{
			_undoText = undoText;
			// A binaural event transaction is used only when graph updates are suppressed and a
			// manager exists; otherwise a plain UndoTransaction is returned.
			if (suppressGraphUpdates && _eventTransactionManager != null)
			{
				IEventTransactionContext transactionContext = SessionNotesEventTransactionContextFactory.CreateBinauralEventTransactionContext(
					new Pair<ISessionNotesProvider>((_upDownAdjustmentViewModels.Left as ISessionNotesProvider), (_upDownAdjustmentViewModels.Right as ISessionNotesProvider)),
					increment,
					_undoText);
				// If the session-notes factory returns null, a bare binaural context carrying the
				// same undo text is used instead.
				return _eventTransactionManager.CreateBinauralEventTransaction(transactionContext ?? new EventTransactionContext(TransactionType.Binaural) { UndoText = undoText });
			}
			return new UndoTransaction(undoText);
		}

		/// <summary>
		/// Gets a previewable command used to call an individual decrement command on multiple adjustments
		/// </summary>
		public PreviewableCommand DecrementCommand { get; private set; }

		/// <summary>
		/// Gets a previewable command used to call an individual increment command on multiple adjustments
		/// </summary>
		public PreviewableCommand IncrementCommand { get; private set; }

		public IAdjustmentSequence AdjustmentSequence
		{
			get
			{
				return this;
			}
		}

		public string IncrementToolTipWithoutSide => _upDownAdjustmentViewModels.First().IncrementToolTipWithoutSide;
		public string DecrementToolTipWithoutSide => _upDownAdjustmentViewModels.First().DecrementToolTipWithoutSide;

		public string GetIncrementTooltip(FittingSide side)
		{
			return AdjustmentBindingUtilities.GetToolTipText(IncrementToolTipWithoutSide, side);
		}

		public string GetDecrementTooltip(FittingSide side)
		{
			return AdjustmentBindingUtilities.GetToolTipText(DecrementToolTipWithoutSide, side);
		}

		public object BeginAdjustmentSequence()
		{
			_transactionContext = new EventTransactionContext(TransactionType.AdjustmentSequenceBinaural);
			_transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);
			// New pairs for each sequence; a side whose view model is not an ISessionNotesProvider
			// keeps its default entries.
			_initialLocalizedPositions = new Pair<string>();
			_initialNormalizedPositions = new Pair<string>();
			_initialPositionIndices = new Pair<List<int>>();

			_upDownAdjustmentViewModels.ForEachSide((upDownAdjustmentViewModel, side) =>
				{
					ISessionNotesProvider sessionNotesProvider = upDownAdjustmentViewModel as ISessionNotesProvider;
					if (sessionNotesProvider != null)
					{
						_initialLocalizedPositions[side] = sessionNotesProvider.GetCurrentPositionString(false);
						_initialNormalizedPositions[side] = sessionNotesProvider.GetCurrentPositionString(true);
						_initialPositionIndices[side] = sessionNotesProvider.GetCurrentPositionIndices();
					}
				});

			return new UndoTransactionMarker();
		}

		public void EndAdjustmentSequence(object transaction, AdjustmentChange rightChange, AdjustmentChange leftChange)
		{
			try
			{
				// Starts with the undo text of the last command transaction; when both sides
				// changed, this text is kept.
				string undoText = _undoText;
				SideHelper sidesChanged = new SideHelper();
				// Example: right Increase, left NoChange gives sides {Right} and the increment
				// tooltip as undo text; both changed gives {Left, Right} with the earlier undo
				// text.
				if (rightChange != AdjustmentChange.NoChange && leftChange != AdjustmentChange.NoChange)
				{
					sidesChanged.Add(FittingSide.Left);
					sidesChanged.Add(FittingSide.Right);
				}
				else if (rightChange != AdjustmentChange.NoChange)
				{
					sidesChanged.Add(FittingSide.Right);
					switch (rightChange)
					{
						case AdjustmentChange.Increase:
							undoText = (string)IncrementCommand.ToolTip;
							break;
						case AdjustmentChange.Decrease:
							undoText = (string)DecrementCommand.ToolTip;
							break;
						default:
							// No change, so no update to undo text needed
							break;
					}
				}
				else if (leftChange != AdjustmentChange.NoChange)
				{
					sidesChanged.Add(FittingSide.Left);
					switch (leftChange)
					{
						case AdjustmentChange.Increase:
							undoText = (string)IncrementCommand.ToolTip;
							break;

						case AdjustmentChange.Decrease:
							undoText = (string)DecrementCommand.ToolTip;
							break;
						default:
							// No change, so no update to undo text needed
							break;
					}
				}

				Pair<ISessionNotesProvider> adjustmentSessionProviders = new Pair<ISessionNotesProvider>(_upDownAdjustmentViewModels[Side.Right] as ISessionNotesProvider, _upDownAdjustmentViewModels[Side.Left] as ISessionNotesProvider);
				// Increment if either side increased, otherwise Decrement; right Decrease with
				// left Increase therefore counts as Increment.
				SessionNotesEventTransactionContextFactory.UpdateBinauralEventTransactionContext(_transactionContext, adjustmentSessionProviders, _initialLocalizedPositions, _initialNormalizedPositions, _initialPositionIndices, (rightChange == AdjustmentChange.Increase || leftChange == AdjustmentChange.Increase) ? UpDownSessionAdjustmentType.Increment : UpDownSessionAdjustmentType.Decrement, sidesChanged, undoText);
			}
			finally
			{
				// In finally, so the transaction is closed and the sequence state cleared even if
				// updating the context throws.
				_transactionDisposable?.Dispose();
				_transactionDisposable = null;
				_transactionContext = null;
			}
		}

		public void Dispose()
		{
			// The composite commands are released first, then each side view model that implements
			// IDisposable.
			AdjustmentBindingUtilities.AttemptDispose(IncrementCommand.BasicCommand);
			AdjustmentBindingUtilities.AttemptDispose(DecrementCommand.BasicCommand);
			
			foreach (IUpDownAdjustmentViewModel viewModel in _upDownAdjustmentViewModels)
			{
				(viewModel as IDisposable)?.Dispose();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
    }
}
