/*
 * Turns firmware parameter changes reported by a pair of fitting instruments into two display
 * lists, one per ear. The constructor subscribes each instrument's handlers to two sources: the
 * serialization orchestrator's completed-transaction event, and, for live fittings whose platform
 * IsPiccolo, the parameter cache's commit event. Dispose detaches the same handlers. Each handler
 * queues work on the WPF dispatcher that appends a blank boundary entry and then, through
 * ProcessInstrumentValues, one entry per parameter value. ClearLogCommand empties both lists, and
 * EnableParameterChangeLogging gates the per-parameter entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.TechnicalToolbox
{
    public class FirmwareParametersLogViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept so that Dispose can walk the same instruments the constructor subscribed to; both
        /// loops tolerate null elements.
        /// </summary>
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;

        /// <summary>
        /// Bound to the left-ear list. Each batch appears as a boundary entry followed by its
        /// parameter entries, in the order the dispatcher runs the queued work.
        /// </summary>
        public ObservableCollection<FirmwareParameterLogEntryViewModel> LeftParametersLogEntries { get; }

        public ObservableCollection<FirmwareParameterLogEntryViewModel> RightParametersLogEntries { get; }

        private ICommand _clearLogCommand;
        public ICommand ClearLogCommand
        {
            get
            {
                // Created on first read and reused afterwards. The command parameter is ignored,
                // and both sides are always cleared together.
                return _clearLogCommand ??= new DelegateCommand
                    (parameter =>
                    {
                        LeftParametersLogEntries.Clear();
                        RightParametersLogEntries.Clear();
                    });
            }
        }

        private bool _enableParameterChangeLogging;

        /// <summary>
        /// Suppresses only the per-parameter entries. The handlers append their boundary entry
        /// before ProcessInstrumentValues checks this flag, so boundaries still appear while
        /// logging is off.
        /// </summary>
        public bool EnableParameterChangeLogging
        {
            get { return _enableParameterChangeLogging; }
            set { SetProperty(ref _enableParameterChangeLogging, value); }
        }


        /// <summary>
        /// Adds one entry per key/value pair of instrumentValues. Left goes to the left list and
        /// every other side value goes to the right list. Example: a batch of three values with
        /// logging on adds three entries after the caller's boundary entry, four in all. Callers
        /// run this inside dispatcher work, so the bound collections are changed on the UI thread.
        /// </summary>
        private void ProcessInstrumentValues(HearingAidSide side, InstrumentValues instrumentValues)
        {
            if (!EnableParameterChangeLogging)
            {
                return;
            }

            foreach (var kvp in instrumentValues)
            {
                var logEntry = new FirmwareParameterLogEntryViewModel(kvp);
                if (side == HearingAidSide.Left)
                {
                    LeftParametersLogEntries.Add(logEntry);
                }
                else
                {
                    RightParametersLogEntries.Add(logEntry);
                }
            }
        }

        public FirmwareParametersLogViewModel(IReadOnlyPair<IFittingInstrument> fittingInstruments)
        {
            // Logging starts enabled. The backing field is set directly rather than through
            // SetProperty.
            _enableParameterChangeLogging = true;
            LeftParametersLogEntries = new ObservableCollection<FirmwareParameterLogEntryViewModel>();
            RightParametersLogEntries = new ObservableCollection<FirmwareParameterLogEntryViewModel>();

            _fittingInstruments = fittingInstruments;
            foreach (var fittingInstrument in _fittingInstruments)
            {
                // A null instrument yields a null virtualHearingAid, so both subscriptions below
                // are skipped for it.
                var virtualHearingAid = fittingInstrument?.VirtualHearingAid;

                //Subscribe to pending cache value changes
                if (virtualHearingAid is not null
                    && fittingInstrument.MarketedHearingAidController?.HearingAidController is { } hearingAidController
                    && hearingAidController.IsLiveFitting
                    && hearingAidController.FirmwareControl?.GetComponent<IReadOnlyParameterCache>() is { } cache
                    && virtualHearingAid.FirmwareConfigurationVersion?.FirmwarePlatform.IsPiccolo() is true
                    )
                {
                    // The cache subscription needs all of these: a virtual hearing aid, a
                    // controller in live fitting, a parameter cache component on its firmware
                    // control, and a platform for which IsPiccolo is true. Side.Left picks the
                    // left handler; any other side picks the right one.
                    cache.ParameterValuesCommittedToDevice += fittingInstrument.Side == Side.Left? LeftSideOnCachedParameterChangesAction: RightSideOnCachedParameterChangesAction;
                }

                if (virtualHearingAid?.SerializationOrchestrator is not null)
                {
                    // Attached whenever the orchestrator exists, independent of the live-fitting,
                    // cache and platform checks above.
                    virtualHearingAid.SerializationOrchestrator.SerializationTransactionCompleted += fittingInstrument.Side == Side.Left? LeftSideOnParameterChangesAction: RightSideOnParameterChangesAction;
                }
            }
        }

        /// <summary>
        /// BeginInvoke queues the list changes on the application dispatcher, so the event may be
        /// raised on any thread. e.SerializedData is read when the queued action runs, not when the
        /// event fires. The left handler works the same way.
        /// </summary>
        private void RightSideOnParameterChangesAction(object? sender, SerializationEventArgs e)
        {
            System.Windows.Application.Current
                .Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frameBoundaryLogEntry = new FirmwareParameterLogEntryViewModel();
                    RightParametersLogEntries.Add(frameBoundaryLogEntry);
                    ProcessInstrumentValues(HearingAidSide.Right, e.SerializedData);
                }));
        }

        private void LeftSideOnParameterChangesAction(object? sender, SerializationEventArgs e)
        {
            System.Windows.Application.Current
                .Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frameBoundaryLogEntry = new FirmwareParameterLogEntryViewModel();
                    LeftParametersLogEntries.Add(frameBoundaryLogEntry);
                    ProcessInstrumentValues(HearingAidSide.Left, e.SerializedData);

                }));
        }

        private void RightSideOnCachedParameterChangesAction(object? sender, EventArgs args)
        {
            // Pending values are fetched on the thread that raised the event, at event time,
            // before the UI work is queued. The left handler does the same.
            var pendingParameterValues = (sender as IReadOnlyParameterCache).GetPendingParameterValues();
            System.Windows.Application.Current
                .Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frameBoundaryLogEntry = new FirmwareParameterLogEntryViewModel();
                    RightParametersLogEntries.Add(frameBoundaryLogEntry);
                    ProcessInstrumentValues(HearingAidSide.Right, pendingParameterValues);
                }));
        }

        private void LeftSideOnCachedParameterChangesAction(object? sender, EventArgs args)
        {
            var pendingParameterValues = (sender as IReadOnlyParameterCache).GetPendingParameterValues();
            System.Windows.Application.Current
                .Dispatcher.BeginInvoke(new Action(() =>
                {
                    var frameBoundaryLogEntry = new FirmwareParameterLogEntryViewModel();
                    LeftParametersLogEntries.Add(frameBoundaryLogEntry);
                    ProcessInstrumentValues(HearingAidSide.Left, pendingParameterValues);
                }));
        }

        /// <summary>
        /// Repeats the constructor's conditions and side choice, so each removal names the same
        /// handler method that was added. base.Dispose runs after all handlers are detached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (var fittingInstrument in _fittingInstruments)
            {
                var virtualHearingAid = fittingInstrument?.VirtualHearingAid;

                if (virtualHearingAid is not null
                    && fittingInstrument.MarketedHearingAidController?.HearingAidController is { } hearingAidController
                    && hearingAidController.IsLiveFitting
                    && hearingAidController.FirmwareControl?.GetComponent<IReadOnlyParameterCache>() is { } cache
                    && virtualHearingAid.FirmwareConfigurationVersion?.FirmwarePlatform.IsPiccolo() is true
                    )
                {
                        cache.ParameterValuesCommittedToDevice -= fittingInstrument.Side == Side.Left? LeftSideOnCachedParameterChangesAction: RightSideOnCachedParameterChangesAction;
                }

                if (virtualHearingAid?.SerializationOrchestrator is not null)
                {
                    virtualHearingAid.SerializationOrchestrator.SerializationTransactionCompleted -= fittingInstrument.Side == Side.Left? LeftSideOnParameterChangesAction: RightSideOnParameterChangesAction;
                }
            }

            base.Dispose(disposing);
        }
    }
}
