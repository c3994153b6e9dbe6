/*
 * Decrement commands for one adjustment that WPF buttons can bind to. A command may be blocked by
 * an external flag, by an optional preset-environment adjustment whose position is Disabled, or by
 * the adjustment being at its lowest enabled position. The constructor subscribes to position,
 * enabled, position-map and environment events, and each of these raises CanExecuteChanged so the
 * bound control re-queries. Dispose removes the same subscriptions. When the adjustment implements
 * ICanIncrementDecrement, the decrement and the limit check are handed to it; otherwise the
 * previous enabled position is worked out from the position map. The derived multi-adjustment
 * variant steps an int position and uses the adjustment's IsMin instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// Holds event subscriptions on the adjustment and its position map, so Dispose must be called
    /// to release them.
    /// </summary>
    public class AdjustmentDecrementCommand<T> : IMoveNextCommand<T>, IDisabledExternallyCommand
    {
        /// <summary>
        /// An optional preset-environment adjustment; while its position is Disabled, this command
        /// cannot execute.
        /// </summary>
        private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;
        protected IAdjustment<T> _adjustment;
        protected int _presetIndex;
        /// <summary>
        /// An optional callback that TryExecute consults first and that can veto the move to the
        /// next position.
        /// </summary>
        protected CancelPositionChangeFunc<T> _cancelPositionChange;

        private bool _disabledExternally;

        public AdjustmentDecrementCommand(AdjustmentInfo<T> adjustmentInfo, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null, CancelPositionChangeFunc<T> cancelPositionChange = null)
        {
            this._presetEnvironmentAdjustment = presetEnvironmentAdjustment;
            // The environment subscription happens before adjustmentInfo is checked, so it is
            // already in place if that check throws.
            this.BindToEnvironmentChanged();
            adjustmentInfo.ThrowIfNull(nameof(adjustmentInfo));
            this._adjustment = adjustmentInfo.Adjustment;
            this._presetIndex = adjustmentInfo.PresetIndex;
            this._adjustment.PositionChanged += this.OnPositionChanged;
            this._adjustment.EnabledChanged += this.OnEnabledChanged;
            if (this._adjustment.PositionMap != null)
                this._adjustment.PositionMap.AnyPositionItemChanged += this.OnAnyPositionMapItemChanged;
            this._cancelPositionChange = cancelPositionChange;
        }

        private void BindToEnvironmentChanged()
        {
            if (this._presetEnvironmentAdjustment != null)
            {
                this._presetEnvironmentAdjustment.PositionChanged += this.PresetEnvironmentAdjustment_PositionChanged;
            }
        }

        private void UnbindFromEnvironmentChanged()
        {
            if (this._presetEnvironmentAdjustment != null)
            {
                this._presetEnvironmentAdjustment.PositionChanged -= this.PresetEnvironmentAdjustment_PositionChanged;
            }
        }

        private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // Only a change into or out of Disabled can change the result of CanExecute, so other
            // environment changes raise no notification.
            if (e.NewPosition == EnvironmentName.Disabled || e.OldPosition == EnvironmentName.Disabled)
            {
                this.FireCanExecuteChanged();
            }
        }

        protected bool IsPresetDisabled()
        {
            // Without a preset-environment adjustment the comparison is against null, which gives
            // false, so the command is never blocked on this ground.
            return this._presetEnvironmentAdjustment?.Position == EnvironmentName.Disabled;
        }

        protected void OnPositionChanged(object sender, PositionChangedEventArgs<T> e)
        {
            this.FireCanExecuteChanged();
        }

        protected void OnEnabledChanged(object sender, EventArgs e)
        {
            this.FireCanExecuteChanged();
        }

        protected void OnAnyPositionMapItemChanged(object sender, EventArgs e)
        {
            this.FireCanExecuteChanged();
        }

        protected void FireCanExecuteChanged()
        {
            // With no WPF Application, or when already on the UI thread, the event is raised
            // directly. Otherwise the method queues itself on the dispatcher and raises the event
            // there later.
            if (System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? true)
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(this.FireCanExecuteChanged));
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            // The checks run in order, so CanDecrement, which may walk the position map, is
            // skipped once the command is disabled externally or the preset is disabled.
            return !this._disabledExternally
                   && !this.IsPresetDisabled()
                   && this.CanDecrement();
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Returns false only when the cancel callback vetoes the move. Otherwise it calls Execute
        /// and returns true, even if Execute's own checks then stop the decrement.
        /// </summary>
        public bool TryExecute()
        {
            if ((this._adjustment != null) && (this._cancelPositionChange != null) &&
                this._cancelPositionChange.Invoke(default(FittingSide), this.GetNextDecrementPosition(), this._presetIndex))
            {
                return false;
            }

            this.Execute(null);
            return true;
        }

        public virtual void Execute(object parameter)
        {
            // Execute repeats the CanExecute conditions, so a direct call while the command is
            // blocked does nothing.
            if (!this._disabledExternally && !this.IsPresetDisabled() && this.CanDecrement())
            {
                if (this._adjustment is ICanIncrementDecrement incDec)
                {
                    incDec.Decrement();
                }
                else
                {
                    // Example: with enabled positions [A, C, D] and the current position D, the
                    // position becomes C.
                    this._adjustment.Position = this.GetNextDecrementPosition();
                }
            }
        }

        /// <summary>
        /// Any exception, for example a null PositionMap or no enabled entry when First is called,
        /// is turned into false.
        /// </summary>
        protected virtual bool CanDecrement()
        {
            try
            {
                if (this._adjustment is ICanIncrementDecrement incDec)
                {
                    return incDec.CanDecrement();
                }

                if (!this._adjustment.Enabled)
                {
                    return false;
                }

                // The lowest enabled entry of the ordered map is taken as the floor. Example: if
                // the map is A(disabled), B, C and the position is C, the floor is B at index 1
                // and C is at index 2, so 2 > 1 gives true.
                var firstPosition = this._adjustment.PositionMap.ToOrderedEnumerable().First(kvPair => kvPair.Value.Enabled).Key;
                var firstIndex = this._adjustment.IndexOfPosition(firstPosition);
                var currentIndex = this._adjustment.IndexOfPosition(this._adjustment.Position);
                return currentIndex > firstIndex;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the same handlers the constructor added, including the environment handler.
        /// </summary>
        public virtual void Dispose()
        {
            this._adjustment.PositionChanged -= this.OnPositionChanged;
            this._adjustment.EnabledChanged -= this.OnEnabledChanged;
            if (this._adjustment.PositionMap != null)
                this._adjustment.PositionMap.AnyPositionItemChanged -= this.OnAnyPositionMapItemChanged;

            this.UnbindFromEnvironmentChanged();
        }

        /// <summary>
        /// Returns CurrentPosition when nothing lower is enabled, so NextPosition equals
        /// CurrentPosition at the bottom.
        /// </summary>
        protected virtual T GetNextDecrementPosition()
        {
            // If the current position is not enabled, the nearest enabled position before it is used.
            var list = this._adjustment.GetEnabledPositions().ToList();
            var currentIndex = list.IndexOf(this._adjustment.Position);

            if (currentIndex < 0)
            {
                var positionIndex = this._adjustment.IndexOfPosition(this._adjustment.Position);
                // Example: with enabled positions [A, C] and the current position B disabled, B is
                // not in the list. B's map index is 1, and only A has a lower index, so A is
                // returned. If no enabled position lies below, DefaultIfEmpty gives back the
                // current position.
                return list.Where(p => this._adjustment.IndexOfPosition(p) < positionIndex).DefaultIfEmpty(this.CurrentPosition).Last();
            }

            if (currentIndex != 0)
            {
                return list[currentIndex - 1];
            }

            return this.CurrentPosition;
        }

        public T NextPosition
        {
            get
            {
                return this.GetNextDecrementPosition();
            }
        }

        public T CurrentPosition
        {
            get
            {
                return this._adjustment.Position;
            }
        }

        /// <summary>
        /// Setting this always raises CanExecuteChanged, even when the value is unchanged.
        /// </summary>
        public bool DisabledExternally
        {
            get { return this._disabledExternally; }
            set
            {
                this._disabledExternally = value;
                this.FireCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Requires the adjustment to implement IMultiUpDownAdjustment; the constructor and Dispose
    /// cast to it without a check.
    /// </summary>
    public class MultiAdjustmentDecrementCommand : AdjustmentDecrementCommand<int>
    {
        public MultiAdjustmentDecrementCommand(AdjustmentInfo<int> adjustmentInfo, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
            : base(adjustmentInfo, presetEnvironmentAdjustment)
        {
            ((IMultiUpDownAdjustment)this._adjustment).IsMinChanged += this.MultiUpDownAdjustment_IsMinChanged;
            ((IMultiUpDownAdjustment)this._adjustment).AnyChildPositionItemChanged += this.OnAnyPositionMapItemChanged;
        }

        private void MultiUpDownAdjustment_IsMinChanged(object sender, EventArgs e)
        {
            this.FireCanExecuteChanged();
        }

        public override bool CanExecute(object parameter)
        {
            // DisabledExternally and CanDecrement are not consulted here; only the preset state
            // and the incrementer or IsMin decide.
            if (this.IsPresetDisabled())
            {
                return false;
            }

            if (this._adjustment is ICanIncrementDecrement incDec)
            {
                return incDec.CanDecrement();
            }

            return !((IMultiUpDownAdjustment)this._adjustment).IsMin;
        }

        public override void Execute(object parameter)
        {
            if (this._adjustment is ICanIncrementDecrement incDec)
            {
                incDec.Decrement();
            }
            else
            {
                // The int position is lowered by exactly one; unlike the base Execute, no
                // CanExecute conditions are repeated here.
                this._adjustment.Position--;
            }
        }

        public override void Dispose()
        {
            // The base unsubscribes the shared handlers first, then the multi-adjustment events
            // are removed.
            base.Dispose();
            ((IMultiUpDownAdjustment)this._adjustment).IsMinChanged -= this.MultiUpDownAdjustment_IsMinChanged;
            ((IMultiUpDownAdjustment)this._adjustment).AnyChildPositionItemChanged -= this.OnAnyPositionMapItemChanged;
        }
    }
}
