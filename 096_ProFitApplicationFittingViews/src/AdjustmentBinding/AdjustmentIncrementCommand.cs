/*
 * A WPF command that moves one adjustment to its next enabled position. It turns the adjustment's
 * position, enabled and position-map events, and those of an optional preset environment
 * adjustment, into a CanExecuteChanged raised on the dispatcher thread. CanExecute and Execute
 * both require that the command is not disabled externally, that the preset is not Disabled, and
 * that CanIncrement passes. Adjustments implementing ICanIncrementDecrement step themselves;
 * otherwise the position is set from the list of enabled positions. TryExecute first lets an
 * optional callback veto the proposed position, and Dispose detaches every handler the constructor
 * attached.
 */
using PRINOZO.Common.Extensions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Utils;
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;
using System.Linq;
using System.Windows.Input;
using System;
using System.Windows;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// Subclasses change the step order by overriding CanIncrement and GetNextIncrementPosition;
	/// CanExecute, Execute, TryExecute and NextPosition all go through these two.
	/// </summary>
	public class AdjustmentIncrementCommand<T> : IMoveNextCommand<T>, IDisabledExternallyCommand
	{
		#region Fields

		/// <summary>
		/// Optional; when null, IsPresetDisabled returns false and preset state never blocks the
		/// command.
		/// </summary>
		private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;
		protected IAdjustment<T> _adjustment;
		/// <summary>
		/// Passed unchanged as the third argument to the cancel callback in TryExecute.
		/// </summary>
		protected int _presetIndex;
		/// <summary>
		/// Optional veto callback; when null, TryExecute never cancels.
		/// </summary>
		protected CancelPositionChangeFunc<T> _cancelPositionChange;
		
		private bool _disabledExternally;

		#endregion Fields

		#region Constructor

		public AdjustmentIncrementCommand(AdjustmentInfo<T> adjustmentInfo, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null, CancelPositionChangeFunc<T> cancelPositionChange = null)
		{
			_presetEnvironmentAdjustment = presetEnvironmentAdjustment;
			BindToEnvironmentChanged();

			adjustmentInfo.ThrowIfNull("adjustmentInfo");
			_adjustment = adjustmentInfo.Adjustment;
			_presetIndex = adjustmentInfo.PresetIndex;

			// These subscriptions are mirrored in Dispose; the position map may be null, so its
			// event is hooked only when a map exists.
			_adjustment.PositionChanged += OnPositionChanged;
			_adjustment.EnabledChanged += OnEnabledChanged;
			if (_adjustment.PositionMap != null)
			{
				_adjustment.PositionMap.AnyPositionItemChanged += OnAnyPositionMapItemChanged;
			}

			_cancelPositionChange = cancelPositionChange;
		}

		private void BindToEnvironmentChanged()
		{
			if (_presetEnvironmentAdjustment != null)
			{
				_presetEnvironmentAdjustment.PositionChanged += PresetEnvironmentAdjustment_PositionChanged;
			}
		}

		private void UnbindFromEnvironmentChanged()
		{
			if (_presetEnvironmentAdjustment != null)
			{
				_presetEnvironmentAdjustment.PositionChanged -= PresetEnvironmentAdjustment_PositionChanged;
			}
		}

		private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
		{
			// Only transitions into or out of Disabled change the result of IsPresetDisabled, so a
			// switch between two other environments raises nothing.
			if (e.NewPosition == EnvironmentName.Disabled || e.OldPosition == EnvironmentName.Disabled)
			{
				FireCanExecuteChanged();
			}
		}

		#endregion

		#region Methods

		protected bool IsPresetDisabled()
		{
			// With no environment adjustment the comparison is null against Disabled, which is
			// false.
			return _presetEnvironmentAdjustment?.Position == EnvironmentName.Disabled;
		}

		protected void OnPositionChanged(object sender, PositionChangedEventArgs<T> e)
		{
			FireCanExecuteChanged();
		}

		protected void OnEnabledChanged(object sender, EventArgs e)
		{
			FireCanExecuteChanged();
		}

		protected void OnAnyPositionMapItemChanged(object sender, EventArgs e)
		{
			FireCanExecuteChanged();
		}

		protected void FireCanExecuteChanged()
		{
			// With no Application (Current null) the event is raised on the calling thread; off
			// the UI thread this same method is queued on the dispatcher, so WPF subscribers
			// receive it on the thread that owns them.
			if (System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? true)
			{
				CanExecuteChanged?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(FireCanExecuteChanged));
			}
		}

		#endregion

		#region ICommand Implementation

		public virtual bool CanExecute(object parameter)
		{
			return !_disabledExternally && !IsPresetDisabled() && CanIncrement();
		}

		public event EventHandler CanExecuteChanged;

		#endregion

		#region IMoveNextCommand<T> Implementation

		public bool TryExecute()
		{
			// The callback gets FittingSide.None, the proposed next position and the preset index;
			// a true result cancels and leaves the position as it is. Without a callback
			// TryExecute returns true even when Execute does nothing because the checks fail.
			if (_adjustment != null &&
				_cancelPositionChange != null &&
				_cancelPositionChange(FittingSide.None, GetNextIncrementPosition(), _presetIndex))
			{
				return false;
			}

			Execute(null);
			return true;
		}

		public virtual void Execute(object parameter)
		{
			// Repeats the CanExecute conditions, so a direct call while the command is not
			// executable does nothing.
			if (!_disabledExternally && !IsPresetDisabled() && CanIncrement())
			{
				// An adjustment that steps itself takes precedence over the position computed
				// here.
				ICanIncrementDecrement incrementableAdjustment = _adjustment as ICanIncrementDecrement;
				if (incrementableAdjustment != null)
				{
					incrementableAdjustment.Increment();
				}
				else
				{
					_adjustment.Position = GetNextIncrementPosition();
				}
			}
		}

		protected virtual bool CanIncrement()
		{
			try
			{
				// The self-stepping path skips the Enabled check below and trusts the adjustment's
				// own answer.
				ICanIncrementDecrement incrementableAdjustment = _adjustment as ICanIncrementDecrement;
				if (incrementableAdjustment != null)
				{
					return incrementableAdjustment.CanIncrement();
				}

				if (_adjustment.Enabled == false)
				{
					return false;
				}

				// find last in order
				int lastPositionIndex = _adjustment.IndexOfPosition(
					_adjustment.PositionMap.ToOrderedEnumerable().Where(kvUnit => kvUnit.Value.Enabled).Last().Key);

				// Compares against the last enabled entry in map order: with enabled indices 0, 2
				// and 3, current 2 gives 2 < 3, true; current 3 gives false. With no enabled entry
				// Last throws and the catch returns false.
				return _adjustment.IndexOfPosition(_adjustment.Position) < lastPositionIndex;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		#region IDisposable Implementation

		public virtual void Dispose()
		{
			_adjustment.PositionChanged -= OnPositionChanged;
			_adjustment.EnabledChanged -= OnEnabledChanged;
			if (_adjustment.PositionMap != null)
			{
				_adjustment.PositionMap.AnyPositionItemChanged -= OnAnyPositionMapItemChanged;
			}

			UnbindFromEnvironmentChanged();
		}

		#endregion

		protected virtual T GetNextIncrementPosition()
		{
			// Order here comes from GetEnabledPositions, not from the map order CanIncrement uses.
			List<T> positions = _adjustment.GetEnabledPositions().ToList();

			// A current position missing from the list gives -1, so the first enabled position is
			// returned; at the last index, or with an empty list (-1 + 1 == 0), the current
			// position comes back unchanged.
			int currentPosIdx = positions.IndexOf(_adjustment.Position);
			if (currentPosIdx + 1 == positions.Count)
				// We are at the edge of a range, so just return the same value.
				return CurrentPosition;
			else
				return positions[currentPosIdx + 1];
		}

		/// <summary>
		/// Recomputed on every read.
		/// </summary>
		public T NextPosition => GetNextIncrementPosition();

		public T CurrentPosition => _adjustment.Position;

		#region IDisabledExternallyCommand Implementation

		public bool DisabledExternally
		{
			get
			{
				return _disabledExternally;
			}
			set
			{
				_disabledExternally = value;
				// Raises CanExecuteChanged even when the value did not change.
				FireCanExecuteChanged();
			}
		}

		#endregion
	}
}
