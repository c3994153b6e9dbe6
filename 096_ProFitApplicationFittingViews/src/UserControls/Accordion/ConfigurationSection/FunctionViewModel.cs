/*
 * Wraps one function type and its non-empty list of functions as a selectable, draggable and
 * cloneable item for the configuration accordion. Selection goes through the shared
 * UserControlSelectionManager. Writing IsSelected only forwards the request to the manager, while
 * the stored flag and its change notification move only through SetSelected. A drag calls the
 * manager and selects the item at start. At the end it schedules the manager's end call and a
 * deselect a quarter second later, then picks a drop animation. The wireless provider is consulted
 * only to disable the SwitchSODS function while SCIF is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Controls.General.WPF.DragAndDrop;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    public class FunctionViewModel : PropertyChangedViewModel, IDragSource, ICloneable
    {
        #region Fields
        private IWirelessFeatureStateProvider _wirelessFeatureStateProvider;
        private readonly IReadOnlyList<UserControlFunction> _functions;
        private bool _isSelected;
        private bool _isDragInProgress;
        #endregion

        #region Constructor
        public FunctionViewModel(UserControlFunctionType functionType, IReadOnlyList<UserControlFunction> functions, UserControlSelectionManager selectionManager, IWirelessFeatureStateProvider wirelessFeatureStateProvider, bool animate)
        {
            // A null or empty list throws, so Functions always holds at least one element.
            if (functions == null || functions.Count == 0)
            {
                throw new ArgumentNullException("Every FunctionViewModel must have at least one function");
            }
            FunctionType = functionType;
            _functions = functions;
            SelectionManager = selectionManager;
            Animate = animate;
            _wirelessFeatureStateProvider = wirelessFeatureStateProvider;
        }
        #endregion

        #region Properties
        public UserControlSelectionManager SelectionManager { get; }

        public bool Animate { get; }

        /// <summary>
        /// Recomputed on every read from the manager's current support flags, with the third
        /// argument fixed at false.
        /// </summary>
        public string Name => FunctionType.GetDisplayName(SelectionManager.SupportsAccessoryVolumeFunction, SelectionManager.SupportsBroadcastFunctionality, false);

        public UserControlFunctionType FunctionType { get; }

        public IReadOnlyList<UserControlFunction> Functions => _functions;

        public bool IsSelected
        {
            get => _isSelected;
            // The setter never writes _isSelected; the field and its notification change only when
            // SetSelected is called.
            set => SelectionManager.SelectFunction(this, value);
        }

        public bool IsEnabled 
        {
            get
            {
                // Only SwitchSODS depends on wireless state, and every other function type is
                // always enabled.
                if (FunctionType == UserControlFunctionType.SwitchSODS)
                {
                    bool isSCIF = _wirelessFeatureStateProvider.IsScifEnabled;
                    // Reading IsEnabled has a side effect: with SCIF on and this item selected, it
                    // asks the manager to deselect it before returning false.
                    if (isSCIF && IsSelected)
                    {
                        IsSelected = false;
                    }
                    return !isSCIF;
                }
                return true;
            }
        }

        public void SetSelected(bool isSelected)
        {
            // Raises the notification under the IsSelected name, so bindings to IsSelected refresh
            // although the setter itself does not store anything.
            SetProperty(ref _isSelected, isSelected, nameof(IsSelected));
        }

        /// <summary>
        /// It is not raised by itself; RefreshIsAnyFunctionSelected must be called when the
        /// manager's state changes.
        /// </summary>
        public bool IsAnyFunctionSelected => SelectionManager.IsAnyFunctionSelected;

        public void RefreshIsAnyFunctionSelected()
        {
            OnPropertyChanged(nameof(IsAnyFunctionSelected));
        }

        /// <summary>
        /// Re-reading IsEnabled after this notification may also deselect a SwitchSODS item if SCIF
        /// has become enabled.
        /// </summary>
        public void RefreshIsEnabled()
        {
            OnPropertyChanged(nameof(IsEnabled));
        }

        public bool IsDragInProgress
        {
            get => _isDragInProgress;
            set => SetProperty(ref _isDragInProgress, value, nameof(IsDragInProgress));
        }
        #endregion

        #region IDragSource Implementation
        public DragDropEffects GetDragEffects(object dataContext)
        {
            return DragDropEffects.Move;
        }

        public object GetData(object dataContext)
        {
            // The item itself is the payload, and the first argument is null.
            return new DragDropData(null, this);
        }

        public void OnDragStart(FrameworkElement sourceItem = null)
        {
            // The manager is told the drag started before this item selects itself through the
            // manager.
            SelectionManager.OnFunctionDragStart();
            IsSelected = true;
        }

        public DropAnimation OnDragEnd(IDropTarget dropTarget)
        {
            // Scheduled before the animation is chosen, so the manager is notified and the item
            // deselected 0.25 s later on this thread's dispatcher whatever the drop result.
            Dispatcher.CurrentDispatcher.DelayInvoke(
                TimeSpan.FromSeconds(.25),
                () =>
                {
                    SelectionManager.OnFunctionDragEnd();
                    IsSelected = false;
                },
                DispatcherPriority.Normal);

            if (dropTarget == null)
            {
                return DropAnimation.Shrink;
            }

            DragDropEffects effects = dropTarget.GetDropEffects(this);
            // For example, a target reporting Move gives None, a target reporting Copy or None
            // gives Shrink, and a missing target returns Shrink above.
            return effects == DragDropEffects.Move ? DropAnimation.None : DropAnimation.Shrink;
        }

        /// <summary>
        /// Nothing is undone here; the selection made in OnDragStart is left as it is.
        /// </summary>
        public void OnDragAborted()
        {
        }
        #endregion
        
        #region ICloneable Implementation
        public object Clone()
        {
            // The copy shares the same function list, manager and provider but has animation off.
            // SetSelected copies the flag directly, without going through the manager.
            var cloned = new FunctionViewModel(FunctionType, _functions, SelectionManager, _wirelessFeatureStateProvider, false);
            cloned.SetSelected(_isSelected);
            return cloned;
        }
        #endregion
    }
}
