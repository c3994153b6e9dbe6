/*
 * Hosts a firmware or tier update process inside a fitting dialog. The constructor picks the view
 * and long-running view model for the update type and gives the view model a service provider that
 * exposes this director as ICanAccessTaskbar, along with the active window's taskbar info. Show
 * binds and subscribes, and Hide undoes both. The close command queues a forced session exit and
 * then force-closes the dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.DeviceUpdate;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// MEF exports this type and any subclass under the ICanAccessTaskbar contract.
    /// </summary>
    [InheritedExport(typeof(ICanAccessTaskbar))]
    internal class DeviceUpdateDirector : FittingDirector, ICanAccessTaskbar
    {
        /// <summary>
        /// Only firmware and tier updates are supported, and any other view type throws. The update
        /// views show both sides.
        /// </summary>
        public DeviceUpdateDirector(WPFFittingDialog parentDialog, FittingViewType updateType)
            : base(parentDialog)
        {
            // Set to both sides before the service provider wraps State.
            State.CurrentSide = FittingSide.Binaural;

            DataContextServiceProvider contextServiceProvider = new DataContextServiceProvider(State);
            contextServiceProvider.AddService<ICanAccessTaskbar>(this);

            var window = ProFitController.Instance.View.TopLevelWindow.ActiveWindow as Window;
            // Null when the active window is not a WPF Window; the view models receive that null.
            var taskBarItemInfo = window?.TaskbarItemInfo;

            switch (updateType)
            {
                case FittingViewType.FV3_UpdateFirmware:
                    {
                        this.HostPanel = new FirmwareUpdateView();
                        this.ProcessViewModel = new FirmwareUpdateViewModel(contextServiceProvider, this, BeginInvoke, contextServiceProvider, taskBarItemInfo);
                        break;
                    }
                case FittingViewType.FV4_UpdateTier:
                    {
                        this.HostPanel = new TierUpdateView();
                        this.ProcessViewModel = new TierUpdateViewModel(contextServiceProvider, this, BeginInvoke, taskBarItemInfo);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException(nameof(updateType));
                    }
            }

            // Reads the caption only after the switch has assigned ProcessViewModel; the default
            // case throws before reaching here.
            parentDialog.Title = this.ProcessViewModel.Caption;

            // Runs after HostPanel and ProcessViewModel are assigned.
            InitializeDirector();
        }

        protected ILongRunningProcessViewModel ProcessViewModel { get; }

        private UserControl HostPanel { get; }

        public override void Show()
        {
            // The guard stops a repeated Show from subscribing the close handler twice.
            if (!IsShowing)
            {
                this.ProcessViewModel.IsActive = true;
                this.HostPanel.DataContext = this.ProcessViewModel;
                this.Dialog.Content = this.HostPanel;
                this.ProcessViewModel.CloseCommandExecuted += OnCloseCommandExecuted;
            }

            base.Show();
        }

        public override void Hide()
        {
            // Unsubscribes before unbinding and deactivating, reversing the steps in Show.
            this.ProcessViewModel.CloseCommandExecuted -= OnCloseCommandExecuted;
            this.HostPanel.DataContext = null;
            this.ProcessViewModel.IsActive = false;
            base.Hide();
        }

        private void OnCloseCommandExecuted(object sender, EventArgs e)
        {
            // The session exit is queued, while the dialog is force-closed at once.
            BeginInvoke.BeginInvoke(() =>
            {
                AppController.Instance.ForceExitSessionWithoutPrompts();
                return;
            });

            Dialog?.ForceClose();
        }

        /// <summary>
        /// Taskbar access follows whether the application's view is the top-level window.
        /// </summary>
        public bool IsTaskbarAccessible => ProFitController.Instance.View.IsTopLevelWindow;
    }
}
