/*
 * Joins several commands into one that can execute when any of them can, and runs them in order
 * inside an optional transaction. Each sub command's CanExecuteChanged handler is detached while
 * it runs, and one combined notification is raised afterwards on the dispatcher thread. Only the
 * first sub command may veto; once it has run, the rest execute without a veto.
 * CompositeMoveNextCommand records each sub command's next position first and skips any whose
 * target changed because an earlier one moved. BeginCommandSequence and EndCommandSequence hold
 * one transaction across repeated executions.
 */
using ProFit.Controls.General.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// Combines several sub commands into a single command.
	/// The contained commands are the underlying instrument level adjustment commands that operate on absolute position.
	/// </summary>
	public class CompositeCommand : IRepeatCommand, IDisabledExternallyCommand
	{
		/// <summary>
		/// CancelableExecute works without a transaction when this is null, since using accepts a
		/// null resource.
		/// </summary>
		public CreateCommandTransaction CommandTransaction { get; set; }

		/// <summary>
		/// Enumerated again in the constructor, Dispose, CanExecute and every execution; each pass
		/// must yield the same instances, or detaching handlers would not match the ones attached.
		/// </summary>
		protected IEnumerable<ICommand> SubCommands { get; set; }

		#region Constructor

		public CompositeCommand(IEnumerable<ICommand> subCommands, CreateCommandTransaction createCommandTransaction)
		{
			CommandTransaction = createCommandTransaction;
			SubCommands = subCommands;
			foreach (ICommand cmd in SubCommands)
			{
				cmd.CanExecuteChanged += Cmd_CanExecuteChanged;
			}
		}

		#endregion Constructor

		#region IDisposable Impl

		public void Dispose()
		{
			foreach (ICommand cmd in SubCommands)
			{
				cmd.CanExecuteChanged -= Cmd_CanExecuteChanged;
				AdjustmentBindingUtilities.AttemptDispose(cmd);
			}

			AdjustmentBindingUtilities.AttemptDispose(CommandTransaction);
		}

		#endregion

		#region Completeness Wrapper

		protected void Cmd_CanExecuteChanged(object sender, EventArgs e)
		{
			OnCanExecuteChanged();
		}

		protected void OnCanExecuteChanged()
		{
			try
			{
				// Same dispatcher pattern as the single commands, except that any exception from
				// subscribers or the dispatcher is swallowed.
				if (System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? true)
				{
					CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(OnCanExecuteChanged));
				}
			}
			catch
			{
			}
		}

		#endregion

		#region IContextWrapper Impl

		private bool _disabledExternally;

		public bool DisabledExternally
		{
			get { return _disabledExternally; }
			set { _disabledExternally = value; OnCanExecuteChanged(); }
		}

		#endregion

		#region ICommand Impl

		public bool CanExecute(object parameter)
		{
			// One executable sub command is enough: if one side is at its maximum and the other is
			// not, the composite stays executable.
			return DisabledExternally == false && SubCommands.Any(c => c.CanExecute(parameter));
		}

		public event EventHandler CanExecuteChanged;

		#endregion

		#region IMoveNextCommand<T> Impl
		public bool TryExecute()
		{
			return CancelableExecute(null);
		}


		public void Execute(object parameter)
		{
			// The parameter is used as the cancel state: a boxed false turns the veto off, and
			// null or any non-bool means cancelable.
			CancelableExecute(parameter);
		}

		public virtual bool CancelableExecute(object cancelState)
		{
			using (CommandTransaction != null ? CommandTransaction(suppressGraphUpdates: true) : null)
			{
				// A boxed bool yields its value; any other object or null gives null, and so true.
				bool cancelable = (cancelState as bool?) ?? true;
				foreach (ICommand command in SubCommands)
				{
					command.CanExecuteChanged -= Cmd_CanExecuteChanged;
					// On a veto the handler is reattached and false is returned before any later
					// command runs. A command that is not cancelable gets the cancel flag as its
					// Execute parameter.
					if (cancelable && command is ICancelableCommand)
					{
						if (!((ICancelableCommand)command).TryExecute())
						{
							command.CanExecuteChanged += Cmd_CanExecuteChanged;
							return false;
						}
					}
					else
					{
						command.Execute(cancelable);
					}
					// From the second command on no veto is possible, so the commands after one
					// that has moved are not cancelled.
					cancelable = false;
					command.CanExecuteChanged += Cmd_CanExecuteChanged;
				}
			}

			// Raised once, after the transaction is disposed; a vetoed run returns before this and
			// raises nothing.
			OnCanExecuteChanged();
			return true;
		}

		#endregion

		#region IRepeatCommand Impl

		public object BeginCommandSequence()
		{
			// Uses suppressGraphUpdates false, unlike the true used for each single execution.
			return CommandTransaction(suppressGraphUpdates: false);
		}

		public void EndCommandSequence(object transaction)
		{
			AdjustmentBindingUtilities.AttemptDispose(transaction);
		}

		#endregion
	}

	/// <summary>
	/// Positions are lists holding one entry per sub command, in sub command order.
	/// </summary>
	public class CompositeMoveNextCommand<T> : CompositeCommand, IMoveNextCommand<IList<T>>
	{
		#region ctor
		public CompositeMoveNextCommand(IEnumerable<IMoveNextCommand<T>> subCommands, CreateCommandTransaction createCommandTransaction)
			: base(subCommands, createCommandTransaction)
		{
		}
		#endregion

		#region IMoveNextCommand<IList<T>> Impl
		public IList<T> NextPosition => GetNextPositions(GetSubCommandsAsMoveNextCommands());
		public IList<T> CurrentPosition => GetCurrentPositions(GetSubCommandsAsMoveNextCommands());

		public override bool CancelableExecute(object cancelState)
		{
			// capture positions before changing adjustments
			IList<IMoveNextCommand<T>> commands = GetSubCommandsAsMoveNextCommands();
			// Recorded before anything moves; entry i belongs to commands[i].
			IList<T> nextPositions = GetNextPositions(commands);

			using (CommandTransaction != null ? CommandTransaction(suppressGraphUpdates: true) : null)
			{
				bool cancelable = (cancelState as bool?) ?? true;
				for (int subCommandIndex = 0; subCommandIndex < commands.Count; subCommandIndex++)
				{
					try
					{
						commands[subCommandIndex].CanExecuteChanged -= Cmd_CanExecuteChanged;
						//ensure there is no external dependency on this instrument adjustment going to the next position before executing
						if (ArePositionsSame(commands[subCommandIndex].NextPosition, nextPositions[subCommandIndex]))
						{
							// Reached only when this command's next position still matches the
							// recorded one; otherwise it is skipped so that an earlier change does
							// not push it to a position nobody asked for.
							if (cancelable)
							{
								if (!commands[subCommandIndex].TryExecute())
								{
									return false;
								}
							}
							else
							{
								commands[subCommandIndex].Execute(cancelable);
							}
						}

						// Set even for a skipped command, so if the first command is skipped no
						// later command can veto.
						cancelable = false;
					}
					finally
					{
						commands[subCommandIndex].CanExecuteChanged += Cmd_CanExecuteChanged;
					}
				}
			}

			OnCanExecuteChanged();

			return true;
		}

		private bool ArePositionsSame(object leftPosition, object rightPosition)
		{
			// List positions are compared element by element; any other values use Equals on the
			// left one.
			if (leftPosition is System.Collections.IList listLeft && rightPosition is System.Collections.IList listRight)
			{
				return Enumerable.SequenceEqual(listLeft.OfType<object>(), listRight.OfType<object>());
			}

			return leftPosition.Equals(rightPosition);
		}

		private IList<T> GetNextPositions(IList<IMoveNextCommand<T>> subcommands)
		{
			List<T> result = new List<T>();
			foreach (IMoveNextCommand<T> cmd in subcommands)
			{
				result.Add(cmd.NextPosition);
			}

			return result;
		}

		private IList<IMoveNextCommand<T>> GetSubCommandsAsMoveNextCommands()
		{
			// The constructor accepts only IMoveNextCommand<T> items, so this covariant cast
			// yields the same commands.
			var commands = (SubCommands as IEnumerable<IMoveNextCommand<T>>);
			return commands.ToList();
		}

		private IList<T> GetCurrentPositions(IList<IMoveNextCommand<T>> subcommands)
		{
			List<T> result = new List<T>();
			foreach (IMoveNextCommand<T> cmd in subcommands)
			{
				result.Add(cmd.CurrentPosition);
			}

			return result;
		}
		#endregion
	}
}
