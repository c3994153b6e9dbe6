/*
 * Presents one side's integer adjustment to a view as a three-state selection: position 0 reads as
 * false, 1 as true, and any other value as null. Changes to the adjustment's position, its enabled
 * flag or its position map, and preset environment moves into or out of Disabled, all run
 * RefreshProperties. That method copies the state in without involving the mediator. Selections
 * made from the view go through the NullableBooleanAdjustmentMediator, which records the value for
 * this Side and supplies the value kept. Preview state is pushed to the mediator on view changes
 * and pulled back when it raises PreviewedSideChanged.
 */
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class NullableBooleanAdjustmentViewModel : PropertyChangedViewModel, INullableBooleanAdjustmentViewModel, IDisposable
    {
        /// <summary>
        /// Its Position and Enabled drive IsSelected and IsEnabled, and it is passed to the tooltip
        /// delegate along with Side.
        /// </summary>
        private readonly IAdjustment<int> _boolAdj;
        private readonly GetToolTip<int> _GetToolTip;
        /// <summary>
        /// Optional; only its moves into or out of EnvironmentName.Disabled cause a refresh.
        /// </summary>
        private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;
        private NullableBooleanAdjustmentMediator _Mediator;
        private bool _IsEnabled = true;
        private bool? _IsSelected;
        private ICommand _setIsSelectedCommand;
        private bool _IsPreviewed;

        public FittingSide Side { get; set; }

        public NullableBooleanAdjustmentMediator Mediator
        {
            get
            {
                return _Mediator;
            }
            // Unsubscribing from the previous mediator first means one view model reacts to only
            // one mediator, and reassigning the same mediator does not run the handler twice.
            set
            {
                if (_Mediator != null)
                    _Mediator.PreviewedSideChanged -= BooleanAdjustmentMediator_PreviewedSideChanged;

                _Mediator = value;

                _Mediator.PreviewedSideChanged += BooleanAdjustmentMediator_PreviewedSideChanged;
            }
        }

        /// <summary>
        /// Reads this side's preview state with updateMediator false, so the value taken from the
        /// mediator is not written back to it.
        /// </summary>
        private void BooleanAdjustmentMediator_PreviewedSideChanged(object sender, EventArgs e)
        {
            if (Mediator != null)
            {
                bool mediatorSetValue = Mediator.IsPreviewed(Side);
                SetIsPreviewed(mediatorSetValue, false);
            }

            // This runs even when Mediator is null, so it throws in that case. Unlike the check
            // above, it reads the preview state of the other side, not of Side.
            var currentSideIsPreviewed = Mediator.IsPreviewed(Side.OtherSide());

            if (!currentSideIsPreviewed)
                OnPropertyChanged("ToolTip");
        }

        public bool IsAdjustmentActive { get { return true; } }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            internal set
            {
                SetProperty(ref _IsEnabled, value);
            }
        }

        public bool? IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Equal values return before the wait cursor is shown; the finally block restores
                // the cursor even if the mediator call throws.
                if (_IsSelected != value)
                {
                    try
                    {
                        ApplicationCursorManager.SetCursor(CursorType.Wait);
                        SetSelectedWithMediator(value, Mediator);
                    }
                    finally
                    {
                        ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
                    }
                }
            }
        }

        public ICommand SetIsSelectedCommand
        {
            get
            {
                if (_setIsSelectedCommand == null)
                    _setIsSelectedCommand = new DelegateCommand<bool?>(execute: parameter => IsSelected = parameter);

                return _setIsSelectedCommand;
            }
        }

        /// <summary>
        /// RefreshProperties uses this so values read from the adjustment are not fed back into the
        /// mediator.
        /// </summary>
        internal void SetSelectedWithoutMediator(bool? isSelected)
        {
            SetSelectedWithMediator(isSelected, null);
        }

        /// <summary>
        /// wasChanged is measured against the value passed in, not the mediator's answer, so
        /// IsSelected is raised even when the mediator hands back the old value.
        /// </summary>
        private void SetSelectedWithMediator(bool? value, NullableBooleanAdjustmentMediator mediator)
        {
            var wasChanged = _IsSelected != value;
            _IsSelected = value;

            if (wasChanged)
            {
                if (mediator != null)
                {
                    mediator.SetIsSelected(Side, _IsSelected);

                    // This forces the value to be from the mediator regardless of what prior value was, such
                    // as after a refresh or when there was a null value set
                    _IsSelected = mediator.IsSelected(Side);
                }

                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsPreviewed
        {
            get
            {
                return _IsPreviewed;
            }
            set
            {
                SetIsPreviewed(value, true);
            }
        }

        /// <summary>
        /// updateMediator is true for view-driven sets and false when the value came from the
        /// mediator's event.
        /// </summary>
        private void SetIsPreviewed(bool value, bool updateMediator)
        {
            if (_IsPreviewed != value)
            {
                _IsPreviewed = value;
                if (updateMediator && Mediator != null)
                    Mediator.SetIsPreviewed(Side, IsPreviewed);

                OnPropertyChanged("IsPreviewed");
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Computed on every read; PreviewedSideChanged raises a change for it so bindings re-read
        /// it.
        /// </summary>
        public string ToolTip => _GetToolTip(_boolAdj, Side);

        /// <summary>
        /// The mediator must be non-null because the Mediator setter subscribes to it;
        /// RefreshProperties runs last so the initial IsEnabled and IsSelected come from the
        /// adjustment.
        /// </summary>
        public NullableBooleanAdjustmentViewModel(NullableBooleanAdjustmentMediator mediator, FittingSide side, IAdjustment<int> adjustment, string name, GetToolTip<int> toolTip, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
        {
            _boolAdj = adjustment;
            Name = name;
            _GetToolTip = toolTip;

            Mediator = mediator;
            Side = side;
            _presetEnvironmentAdjustment = presetEnvironmentAdjustment;

            _boolAdj.PositionChanged += OnPositionChanged;
            _boolAdj.EnabledChanged += OnEnabledChanged;
            _boolAdj.PositionMap.AnyPositionItemChanged += OnAnyPositionItemChanged;

            if (_presetEnvironmentAdjustment != null)
            {
                _presetEnvironmentAdjustment.PositionChanged += PresetEnvironmentAdjustment_PositionChanged;
            }

            RefreshProperties();
        }

        private void OnAnyPositionItemChanged(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        private void OnPositionChanged(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            if (e.NewPosition == EnvironmentName.Disabled || e.OldPosition == EnvironmentName.Disabled)
            {
                // Refresh when the preset environment adjustment position changes to/from a disabled position.
                RefreshProperties();
            }
        }

        private void RefreshProperties()
        {
            IsEnabled = _boolAdj.Enabled;

            bool? isSelected = null;

            // For example, Position 1 gives true, 0 gives false, and 2 or -1 gives null.
            switch (_boolAdj.Position)
            {
                case 0:
                    isSelected = false;
                    break;
                case 1:
                    isSelected = true;
                    break;
                default:
                    isSelected = null;
                    break;
            }

            SetSelectedWithoutMediator(isSelected);
        }

        /// <summary>
        /// Removes the handlers the constructor added to the adjustment, its position map and the
        /// preset adjustment.
        /// </summary>
        public void Dispose()
        {
            _boolAdj.PositionChanged -= OnPositionChanged;
            _boolAdj.EnabledChanged -= OnEnabledChanged;
            _boolAdj.PositionMap.AnyPositionItemChanged -= OnAnyPositionItemChanged;

            if (_presetEnvironmentAdjustment != null)
            {
                _presetEnvironmentAdjustment.PositionChanged -= PresetEnvironmentAdjustment_PositionChanged;
            }
        }
    }
}
