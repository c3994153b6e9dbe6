/*
 * Loads the heavier toolbox tabs lazily, the first time each one is selected, and shows a busy
 * cursor while it does. Each tab has a flag that stops it from being reloaded later. The modeling
 * and firmware tabs are rebound by setting DataContext to null, refreshing the view model, then
 * reattaching it through a queued dispatcher call. A BinauralFittingDataChanged subscription
 * follows the modeling tab's DataContext, and once that tab has been loaded, fitting-data changes
 * trigger a queued refresh. On unload, the window removes the subscription, clears all three
 * DataContexts and forces a garbage collection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for TechnicalToolboxWindow.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class TechnicalToolboxWindow : Window
    {
        #region Private Member Variables

        /// <summary>
        /// These flags are set after a tab's first load and are never reset, so later selections of
        /// the same tab skip the costly refresh.
        /// </summary>
        private bool _initializedModelingData;
        private bool _initializedInputGainCurves;
        private bool _initializedFirmwareParameters;
        /// <summary>
        /// True while a queued modeling refresh is pending; fitting-data changes that arrive in the
        /// meantime are dropped instead of queued again.
        /// </summary>
        private bool _modelingDataUpdateInProgress;

        #endregion

        public TechnicalToolboxWindow()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// The three checks are independent, so any selection change loads whichever of these tabs
        /// is currently selected and not yet initialized.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modelingTab.IsSelected)
                if (modelingTab.DataContext is ModelingDataViewModel vm)
                    if (!_initializedModelingData)
                        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
                        {
                            RefreshModelingData(vm);
                            _initializedModelingData = true;
                        }
            if (inputTab.IsSelected)
                if (inputTab.DataContext is InputGainViewModel vm)
                    if (!_initializedInputGainCurves)
                        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
                        {
                            // Clearing DataContext and then restoring it makes the tab's bindings
                            // re-evaluate against the refreshed curves.
                            inputTab.DataContext = null;
                            vm.RefreshCurves();
                            inputTab.DataContext = vm;
                            _initializedInputGainCurves = true;
                        }
            if (firmwareParametersTab.IsSelected)
                if (firmwareParametersTab.DataContext is FirmwareParametersViewModel vm)
                    if (!_initializedFirmwareParameters)
                        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
                        {
                            InitializeFirmwareParameters(vm);
                            _initializedFirmwareParameters = true;
                        }

        }

        /// <summary>
        /// Unlike the input tab, the view model is reattached through a queued dispatcher call, so
        /// the tab stays unbound until the dispatcher processes that queue entry.
        /// </summary>
        private void RefreshModelingData(ModelingDataViewModel vm)
        {
            modelingTab.DataContext = null;
            vm.RefreshCurves();
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { modelingTab.DataContext = vm; }));
        }

        private void InitializeFirmwareParameters(FirmwareParametersViewModel vm)
        {
            firmwareParametersTab.DataContext = null;
            // The view model is initialized for the fitting model's supported side. The tab is
            // rebound with the same pattern of clearing DataContext and reattaching it through the
            // queue as in RefreshModelingData.
            vm.Initialize(vm.FittingModel.SupportedSide);
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { firmwareParametersTab.DataContext = vm; }));
        }

        /// <summary>
        /// The subscription follows the tab's DataContext, so each refresh's reset to null and back
        /// removes the handler and then attaches it again, and it stays attached only while a
        /// modeling view model is bound.
        /// </summary>
        private void ModelingTab_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ModelingDataViewModel oldVm && oldVm.FittingModel?.FittingDataManager is not null)
                oldVm.FittingModel.FittingDataManager.BinauralFittingDataChanged
                    -= FittingDataManagerOnBinauralFittingDataChanged;
            if (e.NewValue is ModelingDataViewModel newVm && newVm.FittingModel?.FittingDataManager is not null)
                newVm.FittingModel.FittingDataManager.BinauralFittingDataChanged
                    += FittingDataManagerOnBinauralFittingDataChanged;
        }

        private void FittingDataManagerOnBinauralFittingDataChanged(object sender, BinauralFittingDataChangedEventArgs e)
        {
            // Ignored until the modeling tab has been loaded once; the in-progress flag merges a
            // burst of changes into a single queued refresh.
            if (_initializedModelingData && !_modelingDataUpdateInProgress)
            {
                _modelingDataUpdateInProgress = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    // The DataContext is read when the queued call runs, not when the event was
                    // raised.
                    RefreshModelingData(modelingTab.DataContext as ModelingDataViewModel);
                    // Cleared only after the refresh, so changes that arrive before this queued
                    // call completes do not queue another refresh.
                    _modelingDataUpdateInProgress = false;
                }));
            }
        }

        /// <summary>
        /// The modeling subscription is removed explicitly before the DataContexts are cleared.
        /// </summary>
        private void TechnicalToolboxWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            /* Clear data bindings. */
            if(modelingTab.DataContext != null)
            {
                if(modelingTab.DataContext is ModelingDataViewModel oldVm && oldVm.FittingModel?.FittingDataManager is not null)
                    oldVm.FittingModel.FittingDataManager.BinauralFittingDataChanged
                        -= FittingDataManagerOnBinauralFittingDataChanged;
            }
            modelingTab.DataContext = null;
            firmwareParametersTab.DataContext = null;
            inputTab.DataContext = null;
            // Forces a full collection once the tabs no longer reference their view models.
            GC.Collect();
        }

        #endregion
    }
}
