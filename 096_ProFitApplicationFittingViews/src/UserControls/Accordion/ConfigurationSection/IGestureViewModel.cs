/*
 * View model contract for one user control gesture in the configuration section. It holds the
 * assigned function and an optional sub-function, ear-to-ear support and selection, and
 * drop-target state for functions dragged onto the gesture. It also covers an info popup and the
 * clear and click commands, and it announces activation changes through IsActivatedChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    public interface IGestureViewModel
    {
        UserControlGesture GestureType { get; }
        FittingSide CurrentSide { get; }
        System.Collections.Generic.List<UserControlFunction> EnabledFunctions { get; }
        bool IsAnyFunctionSelected { get; }
        bool IsE2EEnabled { get; }
        bool IsE2ESelected { get; set; }
        bool IsE2ESupported { get; }
        string Name { get; }
        /// <summary>
        /// Side is a different type from the FittingSide returned by CurrentSide.
        /// </summary>
        Side Side { get; }
        FunctionViewModel SelectedFunctionViewModel { get; set; }
        UserControlFunction SelectedFunction { get; set; }
        bool IsWireless { get; }
        bool HasFunction { get; }
        ICommand ClearCommand { get; }
        ICommand GestureClickCommand { get; }
        bool IsVisible { get; }
        DropTargetState DropTargetState { get; }
        bool IsDragOver { get; }
        bool CanDelete { get; }
        string SelectedFunctionName { get; }
        bool HasSubOptions { get; }
        ObservableCollection<UserControlSubFunctionViewModel> SubOptions { get; }
        /// <summary>
        /// Nullable, so it may be null when no sub-function is chosen.
        /// </summary>
        UserControlSubFunctionViewModel? SelectedSubFunction { get; }
        bool AreSubOptionsExpanded { get; set; }
        bool HasTextForInfoPopup { get; }
        bool ShowInfoPopup { get; set; }
        string InfoPopupText { get; }
        ICommand ShowInfoPopupCommand { get; }
        bool IsActivated { get; }
        bool IsActivatedViaEarToEar { get; set; }
        event EventHandler IsActivatedChanged;
        /// <summary>
        /// Given the functions being dragged and whether the gesture is selected, this sets
        /// DropTargetState, which ResetCurrentDropState and RefreshCurrentDropTargetState reset or
        /// recompute.
        /// </summary>
        void UpdateCurrentDropState(System.Collections.Generic.IEnumerable<UserControlFunction> functionsBeingDragged, bool isSelected);
        void SetSelectedFunction(UserControlFunction function, bool updateAdjustment);
        void ResetCurrentDropState();
        void RefreshCurrentDropTargetState();
        void CancelSelection();
    }
}
