/*
 * Provides the shared behaviour for menu commands that switch the fitting graph to one display
 * mode and show a check mark while that mode is active. When the active view changes, the command
 * takes the active controller if it is a ProFitFittingController and moves its event subscriptions
 * from the old controller to the new one. Any of the subscribed model or mediator events calls
 * RaiseEvents, which re-announces IsChecked and fires CanExecuteChanged so bound menu items
 * update. Subclasses supply DisplayMode, and may override GetNewDisplayMode to compute the mode
 * actually set and DataTrackingGraphViewName to turn on usage tracking.
 */
using System;
using System.Windows.Input;

using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// The base command for ChangeGraphDisplayMode command.
    /// </summary>
    internal abstract class ChangeGraphDisplayModeCommandBase : ActiveViewDependentCommandBase, ICheckableButtonCommand
    {
        /// <summary>
        /// Backing field for FittingController; it is null while the active controller is not a
        /// fitting controller, and then IsChecked and CanExecute report false and Execute does
        /// nothing.
        /// </summary>
        private ProFitFittingController fittingController;

        /// <summary>
        /// Gets the display mode.
        /// </summary>
        protected abstract GraphDisplayModeChange DisplayMode { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeGraphDisplayModeCommandBase" /> class.
        /// </summary>
        /// <param name="uiActionCategory">The User action category.</param>
        public ChangeGraphDisplayModeCommandBase(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        /// <summary>
        /// Handles the <see cref="Controller.ViewChanged" /> event of the <see cref="AppController.Instance" /> instance.
        /// </summary>
        /// <param name="sender">The <see cref="AppController" /> instance.</param>
        /// <param name="e">The <see cref="ViewChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            // The as-cast yields null for any other controller type, so switching to a non-fitting
            // view detaches every handler from the previous controller through the setter.
            this.FittingController = AppController.Instance.ActiveController as ProFitFittingController;
            // The setter raises nothing itself, so the check mark is re-evaluated here against the
            // newly assigned controller.
            this.OnPropertyChanged(nameof(this.IsChecked));

            base.OnViewChanged(sender, e);
        }

        /// <summary>
        /// The fitting controller
        /// </summary>
        protected ProFitFittingController FittingController
        {
            get
            {
                return this.fittingController;
            }
            private set
            {
                // Skipping the same instance keeps handlers from being added twice, which would
                // run RaiseEvents twice per event and leave one subscription behind after a single
                // removal.
                if (this.fittingController != value)
                {
                    if (this.fittingController != null)
                    {
                        // Handlers come off the old controller before the field is replaced, so a
                        // controller that is no longer active cannot trigger refreshes of this
                        // command.
                        this.fittingController.Model.CurrentMemoryEnvironmentChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.CurrentGraphDisplayTypeChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.CouplerChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingDeviceGainChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingInputStimulusChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingGainChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.InputStimulusChanged -= this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingMultiCurveChanged -= this.OnFittingContextChanged;
                    }

                    this.fittingController = value;

                    // These eight subscriptions mirror the removals above one for one; adding an
                    // event to one list without the other leaves a handler attached.
                    if (this.fittingController != null)
                    {
                        this.fittingController.Model.CurrentMemoryEnvironmentChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.CurrentGraphDisplayTypeChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.CouplerChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingDeviceGainChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingInputStimulusChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingGainChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.InputStimulusChanged += this.OnFittingContextChanged;
                        this.fittingController.GraphDisplayModeMediator.ShowingMultiCurveChanged += this.OnFittingContextChanged;
                    }
                }
            }
        }

        /// <summary>
        /// One handler serves all eight events and ignores their data, because any of these changes
        /// may alter both the checked state and whether the mode can be set.
        /// </summary>
        private void OnFittingContextChanged(object sender, EventArgs e)
        {
            this.RaiseEvents();
        }

        /// <summary>
        /// The data tracking name for the viewed graph.
        /// </summary>
        protected virtual string DataTrackingGraphViewName => null;

        /// <summary>
        /// Gets the new display mode.
        /// </summary>
        /// <returns>The new display mode.</returns>
        protected virtual GraphDisplayModeChange GetNewDisplayMode()
        {
            // By default the mode to set is the same mode IsChecked tests; an override can derive
            // it from current state, for example by negating IsChecked to toggle a flag.
            return this.DisplayMode;
        }

        /// <summary>
        /// Gets a value indicating whether the command is checked.
        /// </summary>
        public virtual bool IsChecked => this.FittingController?.GraphDisplayModeMediator.IsInDisplayMode(DisplayMode) ?? false;

        /// <summary>
        /// Determines if the command is valid for the current state.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter))
            {
                // The mediator is asked about GetNewDisplayMode rather than DisplayMode, so an
                // overriding subclass is validated against the mode Execute will actually apply.
                return this.FittingController?.GraphDisplayModeMediator.CanSetDisplayMode(this.GetNewDisplayMode()) ?? false;
            }

            return false;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public override void Execute(object parameter)
        {
            if (this.FittingController != null)
            {
                // The busy cursor covers both tracking and the mode change and is restored when
                // the using block disposes it, also if an exception leaves the block.
                using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
                {
                    // Tracking runs only when a subclass gives a non-blank name; the base default
                    // of null skips it.
                    if (!string.IsNullOrWhiteSpace(this.DataTrackingGraphViewName))
                    {
                        string buttonType;
                        // A parameter that is not a MenuItemCommandContext, including null, leaves
                        // the nullable empty and falls back to the menu-item prefix. Example:
                        // GraphContextMenu with name "GV_2CG" tracks "Graph_ContextMenu_GV_2CG".
                        var menuItemCommandContext = parameter as MenuItemCommandContext?;

                        if (menuItemCommandContext.HasValue)
                        {
                            switch (menuItemCommandContext.Value)
                            {
                                case MenuItemCommandContext.GraphContextMenu:
                                    buttonType = "Graph_ContextMenu_";
                                    break;
                                case MenuItemCommandContext.GraphControlBarMenu:
                                    buttonType = "UpperGraphs_Control_";
                                    break;
                                default:
                                    buttonType = "MenuItem_Display_";
                                    break;
                            }
                        }
                        else
                        {
                            buttonType = "MenuItem_Display_";
                        }

                        TrackData.GraphViewChanged(buttonType + this.DataTrackingGraphViewName);
                    }
                    // GetNewDisplayMode is called again here, so a toggling override computes its
                    // value from the state at the moment of execution.
                    this.FittingController.GraphDisplayModeMediator.SetDefaultDisplayMode(this.GetNewDisplayMode());
                    // Refreshing right after setting the mode updates the check mark and
                    // executability even if the mediator raises no change event.
                    this.RaiseEvents();
                }
            }
        }
        
        /// <summary>
        /// Raise PropertyChanged events for all the properties of this command.
        /// </summary>
        protected void RaiseEvents()
        {
            this.OnPropertyChanged(nameof(this.IsChecked));
            // Notifies listeners to re-query CanExecute, which consults the mediator for the
            // current mode.
            base.FireCanExecuteChanged();
        }
    }
}
