/*
 * Stands in for a gesture view model that is never shown or activated. Only the gesture type and
 * wireless flag come from the constructor. EnabledFunctions starts empty and the other properties
 * keep their defaults unless a caller uses a public setter. Every method does nothing. Setting
 * IsActivated only raises IsActivatedChanged, so subscribers see a change event while the getter
 * still reports false.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    public class DummyGestureViewModel : IGestureViewModel
    {
        public DummyGestureViewModel(UserControlGesture gestureType, bool isWireless)
        {
            // Only these two values and EnabledFunctions are set here; everything else stays
            // false, null or zero.
            GestureType = gestureType;
            IsWireless = isWireless;
            // An empty list lets callers enumerate enabled functions without a null check, whereas
            // EnabledFunctionWrappers and SubOptions are never assigned and stay null.
            EnabledFunctions = new List<UserControlFunction>();
        }

        public UserControlGesture GestureType { get; }

        /// <summary>
        /// Always false, so a view that binds visibility to it hides this gesture.
        /// </summary>
        public bool IsVisible => false;

        public FittingSide CurrentSide { get; private set;}

        public List<UserControlSubFunctionViewModel> EnabledFunctionWrappers { get; private set;}
        public List<UserControlFunction> EnabledFunctions { get; private set;}
        public bool IsAnyFunctionSelected { get; private set;}
        public bool IsE2EEnabled { get; private set; }
        public bool IsE2ESelected { get; set;}
        public bool IsE2ESupported { get; private set; }
        public string Name { get; private set;}
        public Side Side { get; private set;}
        public FunctionViewModel SelectedFunctionViewModel { get; set;}
        public UserControlFunction SelectedFunction { get; set; }
        public IGestureViewModel OppositeSideSameTypeGesture { get; set;}
        public IGestureViewModel SameSideOppositeTypeGesture { get; set;}
        public IGestureViewModel CurrentlyLinkedGesture { get; set; }
        public bool IsWireless { get; private set;}
        public bool HasFunction { get; private set; }

        public bool IsActivated
        {
            get => false;
            // The value is discarded; the setter only fires IsActivatedChanged, and a later read
            // still returns false.
            set => IsActivatedChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool IsActivatedViaEarToEar { get; set; }
        public event EventHandler IsActivatedChanged;

        /// <summary>
        /// Clear, drop-state, selection and cancel calls are accepted and ignored, so callers can
        /// treat this like any other gesture.
        /// </summary>
        public void ExecuteClear() { }
        /// <summary>
        /// None of the commands are assigned in this class, so bindings receive null.
        /// </summary>
        public System.Windows.Input.ICommand ClearCommand { get; private set; }
        public System.Windows.Input.ICommand GestureClickCommand { get; private set; }
        public DropTargetState DropTargetState { get; private set; }
        public bool IsDragOver { get; private set; }
        public void UpdateCurrentDropState(IEnumerable<UserControlFunction> functionsBeingDragged, bool isSelected) { }
        public void SetSelectedFunction(UserControlFunction function, bool updateAdjustment) { }
        public bool CanDelete { get; private set; }
        public void ResetCurrentDropState() { }
        public void RefreshCurrentDropTargetState() { }
        public string SelectedFunctionName { get; private set; }

        public bool HasSubOptions { get; private set; }
        public System.Collections.ObjectModel.ObservableCollection<UserControlSubFunctionViewModel> SubOptions { get; private set; }
        public UserControlSubFunctionViewModel SelectedSubFunction { get; set; }
        public bool AreSubOptionsExpanded { get; set; }
        public bool HasTextForInfoPopup { get; }
        public bool ShowInfoPopup { get; set; }
        public string InfoPopupText { get; }
        public void CancelSelection() { }
        public System.Windows.Input.ICommand ShowInfoPopupCommand { get; }
    }
}
