/*
 * Presents one instrument side's firmware parameters as sorted rows, built at construction from
 * serialization-orchestrator values plus any values held only in the optional read-only cache,
 * with more rows read live from the instrument on request. Three paths keep the rows current:
 * orchestrator transaction events, cache commit events and explicit refresh requests. Each path
 * matches incoming values to rows, sets them, and collects one log entry per changed value under a
 * shared timestamp. It then appends that batch and raises ParameterValuesChanged once if anything
 * changed. The three observable collections share one lock registered with WPF collection
 * synchronization, and Dispose removes the two event subscriptions made by the constructor.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.TechnicalToolbox.Parameters.Factories;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;

namespace ProFit.Application.TechnicalToolbox.Parameters.ViewModels
{
    /// <summary>
    /// A view-model for a tool which allows firmware parameters to be viewed/observed.
    /// </summary>
    public class FirmwareParametersSideViewModel : ViewModelBase
    {
        private readonly IFittingInstrument _fittingInstrument;
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        /// <summary>
        /// May be null; the constructor and Dispose check it before subscribing or unsubscribing,
        /// and the cache-commit handler reads pending values from the event sender rather than from
        /// this field.
        /// </summary>
        private readonly IReadOnlyParameterCache _parameterCache;
        /// <summary>
        /// One lock object shared by Parameters, ParameterChangeLogEntries and AvailableContexts;
        /// it is registered with WPF and held whenever their contents are replaced or log entries
        /// appended, so bindings and updates coordinate on the same object.
        /// </summary>
        private readonly object _collectionLock = new object();

        private string _selectedContext;
        /// <summary>
        /// Becomes true only after a successful full live read; until then every toggle of
        /// IsShowingAllParameters attempts that read first.
        /// </summary>
        private bool _initialDigitalParameterAccessReadPerformed = false;
        private bool _isShowingOnlyChanges = false;
        private bool _isShowingAllParameters = false;
        private bool _isLogging = false;

        /// <summary>
        /// Occurs when one (or more) parameter values changes.
        /// </summary>
        public event EventHandler ParameterValuesChanged;

        /// <summary>
        /// Indicates whether or not the view-model represents a live-fitting scenario.
        /// </summary>
        public bool IsLiveFitting { get; }

        /// <summary>
        /// The collection of parameters.
        /// </summary>
        public ObservableCollectionEx<ParameterViewModel> Parameters { get; }

        /// <summary>
        /// The collection of available contexts.
        /// </summary>
        public ObservableCollectionEx<string> AvailableContexts { get; }

        /// <summary>
        /// A collection of parameter-change event logs.
        /// </summary>
        public ObservableCollectionEx<ParameterChangeLogEntryViewModel> ParameterChangeLogEntries { get; }

        /// <summary>
        /// Gets the side of the instrument being represented.
        /// </summary>
        public FittingSide InstrumentSide
        {
            get { return _fittingInstrument.Side.ToFittingSide(); }
        }

        /// <summary>
        /// Gets or sets a context with which to filter the parameters by.
        /// </summary>
        public string SelectedContext
        {
            get
            {
                return _selectedContext;
            }
            set
            {
                SetProperty(ref _selectedContext, value);
            }
        }

        /// <summary>
        /// Gets or sets a value which determines whether to show all parameters or just those which have changed in the current/latest session.
        /// </summary>
        public bool IsShowingOnlyChanges
        {
            get
            {
                return _isShowingOnlyChanges;
            }
            set
            {
                SetProperty(ref _isShowingOnlyChanges, value);
            }
        }

        /// <summary>
        /// Gets a command used to toggle the <see cref="IsShowingOnlyChanges"/> property.
        /// </summary>
        public ICommand ToggleIsShowingOnlyChangesCommand { get; }

        /// <summary>
        /// Gets or sets a value which determines whether to show all parameters or just a subset of those which are known.
        /// </summary>
        public bool IsShowingAllParameters
        {
            get
            {
                return _isShowingAllParameters;
            }
            set
            {
                SetProperty(ref _isShowingAllParameters, value);
            }
        }

        /// <summary>
        /// Gets a command used to toggle the <see cref="IsShowingAllParameters"/> property.
        /// </summary>
        public ICommand ToggleIsShowingAllParametersCommand { get; }

        /// <summary>
        /// Gets or sets a value which determines whether changes to parameter values should be logged.
        /// </summary>
        public bool IsLogging
        {
            get
            {
                return _isLogging;
            }
            set
            {
                SetProperty(ref _isLogging, value);
            }
        }

        /// <summary>
        /// Gets a command used to toggle the <see cref="IsLogging"/> property.
        /// </summary>
        public ICommand ToggleIsLoggingCommand { get; }

        /// <summary>
        /// Gets a command used to clear the parameter-change log.
        /// </summary>
        public ICommand ClearLogCommand { get; }

        /// <summary>
        /// Gets a command used to export the currently filtered signals as comma-separated values.
        /// </summary>
        public ICommand ExportParametersCommand { get; }

        /// <summary>
        /// Gets a command used to invoke a refresh of parameters.
        /// </summary>
        public ICommand RefreshParametersCommand { get; }

        /// <summary>
        /// Constructs a new instance of the <see cref="ProFit.Application.TechnicalToolbox.Parameters.ViewModels.FirmwareParametersSideViewModel"/> class.
        /// </summary>
        /// <param name="fittingInstrument">The fitting-instrument whose parameters are being presented.</param>
        /// <param name="serializationOrchestrator">The serialization-orchestrator used to retrieve parameter values.</param>
        /// <param name="parameterCache">An optional <see cref="IReadOnlyParameterCache"/> responsible for holding parameter-values retrieved from the instrument.</param>
        /// <param name="parameterDescriptions">A collection of available parameter descriptions, keyed by parameter name.</param>
        public FirmwareParametersSideViewModel(IFittingInstrument fittingInstrument, ISerializationOrchestrator serializationOrchestrator, IReadOnlyParameterCache parameterCache, IDictionary<string, string> parameterDescriptions)
        {
            _fittingInstrument = fittingInstrument ?? throw new ArgumentNullException(nameof(fittingInstrument));
            _serializationOrchestrator = serializationOrchestrator ?? throw new ArgumentNullException(nameof(serializationOrchestrator));
            _parameterCache = parameterCache;

            {
                // Each serialized key can yield several rows, because the factory returns a
                // collection of row view-models per value; the dictionary holds those collections
                // until they are flattened and sorted.
                var parameterValues = _serializationOrchestrator.Serialize(false);
                var parameterViewModelsDictionary = parameterValues.ToDictionary(parameter => parameter.Key, parameter => ParameterViewModelFactory.CreateParameterViewModels(parameter.Key, parameter.Value, GetParameterDescription(parameterDescriptions, parameter.Key.Name), ParameterSource.SerializationOrchestrator));

                // Cache values only fill keys the orchestrator did not supply, so orchestrator
                // rows win on overlap; each row records its source, which later decides which
                // event path may update it. With no cache this step is skipped.
                _parameterCache?.GetCachedParameterValues()
                    .Where(parameter => !parameterViewModelsDictionary.ContainsKey(parameter.Key))
                    .ForEach(parameter =>
                    {
                        parameterViewModelsDictionary.Add(parameter.Key, ParameterViewModelFactory.CreateParameterViewModels(parameter.Key, parameter.Value, GetParameterDescription(parameterDescriptions, parameter.Key.Name), ParameterSource.ReadOnlyParameterCache));
                    });

                // Rows are ordered by Context, then Name, then Index; the same key is reused when
                // live rows are merged in later.
                Parameters = new ObservableCollectionEx<ParameterViewModel>(parameterViewModelsDictionary.SelectMany(kvp => kvp.Value).OrderBy(parameter => parameter.Context).ThenBy(parameter => parameter.Name).ThenBy(parameter => parameter.Index));
                // Registering the lock lets WPF bindings read the collection while other code
                // changes it under that same lock.
                BindingOperations.EnableCollectionSynchronization(Parameters, _collectionLock);

                ParameterChangeLogEntries = new ObservableCollectionEx<ParameterChangeLogEntryViewModel>();
                BindingOperations.EnableCollectionSynchronization(ParameterChangeLogEntries, _collectionLock);
            }

            // "All Contexts" is placed first, followed by the distinct sorted contexts; for row
            // contexts B, A, B the list is "All Contexts", "A", "B". Union also removes
            // duplicates.
            AvailableContexts = new ObservableCollectionEx<string>(new List<string> { "All Contexts" }.Union(Parameters.Select(parameter => parameter.Context).Distinct().OrderBy(context => context)));
            BindingOperations.EnableCollectionSynchronization(AvailableContexts, _collectionLock);
            // The filter starts on the first entry, "All Contexts".
            SelectedContext = AvailableContexts.First();

            ToggleIsShowingOnlyChangesCommand = new DelegateCommand<bool>(parameter => IsShowingOnlyChanges = parameter);
            ToggleIsShowingAllParametersCommand = new DelegateCommand<bool>(parameter =>
            {
                // The one-time read runs whether the toggle is being switched on or off, as long
                // as no read has succeeded yet.
                if (!_initialDigitalParameterAccessReadPerformed)
                {
                    // The wait cursor is restored when the using block ends, including on either
                    // early return.
                    using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
                    {
                        try
                        {
                            // Passing null instead of an identifier list is the same form
                            // RefreshDigitalParameterAccessParameters uses when it has no live
                            // rows to name.
                            var digitalParameterAccessesTask = new TaskReadModeledInstrumentValues(_fittingInstrument.Side, null);
                            if (_fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(digitalParameterAccessesTask))
                            {
                                // Only identifiers without an existing row are taken, so values
                                // already shown from the orchestrator or cache are not duplicated
                                // as live rows.
                                var allModeledParameterIdentifiers = digitalParameterAccessesTask.Result.Where(kvp => Parameters.All(pvm => pvm.Identifier != kvp.Key));
                                var newParameterViewModels = new List<ParameterViewModel>();
                                foreach (var kvp in allModeledParameterIdentifiers)
                                {
                                    foreach (var parameterViewModel in ParameterViewModelFactory.CreateParameterViewModels(kvp.Key, kvp.Value, GetParameterDescription(parameterDescriptions, kvp.Key.Name), ParameterSource.LiveAidAccess))
                                    {
                                        newParameterViewModels.Add(parameterViewModel);
                                    }
                                }
                                // The existing and new rows are sorted together by the same Context, Name, Index key
                                // used at construction.
                                var orderedParameterViewModels = Parameters.Concat(newParameterViewModels).OrderBy(pvm => pvm.Context).ThenBy(pvm => pvm.Name).ThenBy(pvm => pvm.Index).ToList();
                                // Rows and contexts are replaced together under the shared lock so
                                // bound views see a matching set of both.
                                lock (_collectionLock)
                                {
                                    Parameters.ReplaceContents(orderedParameterViewModels);
                                    AvailableContexts.ReplaceContents(new List<string> { "All Contexts" }.Union(Parameters.Select(pvm => pvm.Context).Distinct().OrderBy(context => context)));
                                }
                                // Set only here, after rows are merged, so a failed attempt leaves
                                // later toggles free to retry.
                                _initialDigitalParameterAccessReadPerformed = true;
                            }
                            else
                            {
                                // A failed task run leaves IsShowingAllParameters unchanged and
                                // the read flag false.
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception during the read is swallowed in the same way, leaving
                            // the property and the flag unchanged.
                            return;
                        }
                    }
                }
                // Reached only when the full read has succeeded, now or on an earlier toggle.
                IsShowingAllParameters = parameter;
            });
            ToggleIsLoggingCommand = new DelegateCommand<bool>(parameter => IsLogging = parameter);
            // Clears only the log; parameter values and their HasChanged states are untouched.
            ClearLogCommand = new DelegateCommand(parameter => ParameterChangeLogEntries.Clear());
            // The command parameter is cast with as, so a parameter of another type arrives as
            // null.
            ExportParametersCommand = new DelegateCommand(parameter => ExecuteExportParameters(parameter as IEnumerable<ParameterViewModel>));
            RefreshParametersCommand = new DelegateCommand(parameter => RefreshDigitalParameterAccessParameters(parameter as IEnumerable<ParameterViewModel>));

            // Captured once at construction; RefreshDigitalParameterAccessParameters returns
            // immediately when this is false.
            IsLiveFitting = _fittingInstrument.CanCommunicateWithLiveInstrument;

            // Both subscriptions made here are removed again in Dispose.
            _serializationOrchestrator.SerializationTransactionCompleted += SerializationOrchestrator_SerializationTransactionCompleted;

            if (_parameterCache != null)
            {
                _parameterCache.ParameterValuesCommittedToDevice += ParameterCache_ParameterValuesCommittedToDevice;
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing drops the event delegates through which the orchestrator and cache
            // would otherwise keep this view-model reachable and keep updating it.
            _serializationOrchestrator.SerializationTransactionCompleted -= SerializationOrchestrator_SerializationTransactionCompleted;

            if (_parameterCache != null)
            {
                _parameterCache.ParameterValuesCommittedToDevice -= ParameterCache_ParameterValuesCommittedToDevice;
            }

            base.Dispose(disposing);
        }

        private void ParameterCache_ParameterValuesCommittedToDevice(object sender, EventArgs e)
        {
            // One timestamp is shared by every log entry produced from this commit.
            var timeOfSynchronizationEvent = DateTime.Now;
            var logEntriesToRaise = new List<ParameterChangeLogEntryViewModel>();

            // Pending values come from the sender cast as a cache, not from the _parameterCache
            // field.
            foreach (var parameter in (sender as IReadOnlyParameterCache)?.GetPendingParameterValues())
            {
                // Only rows created from the cache are updated, matched on Context, Name and
                // element index; SingleOrDefault throws if two such rows match.
                var matchingVm = Parameters?.SingleOrDefault(vm => vm.ParameterSource == ParameterSource.ReadOnlyParameterCache && vm.Context == parameter.Key.Context && vm.Name == parameter.Key.Name && vm.Index == parameter.Key.Element);
                if (matchingVm != null)
                {
                    // The old value is captured before SetValue so the log entry can record both
                    // the previous and the new value.
                    var originalValue = matchingVm.GetValue();

                    // A log entry is created only when SetValue returns true.
                    if (matchingVm.SetValue(parameter.Value))
                    {
                        LogParameterChange(matchingVm, originalValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                    }
                }
            }

            // Entries are appended and the event raised as one batch, after all rows are updated.
            LogParameterChanges(logEntriesToRaise);
        }

        /// <summary>
        /// Invokes a read of parameters
        /// </summary>
        /// <param name="parameters"></param>
        public void RefreshDigitalParameterAccessParameters(IEnumerable<ParameterViewModel> parameters)
        {
            // Offline sessions return at once, logging nothing and raising no event.
            if (!IsLiveFitting)
            {
                return;
            }

            var logEntriesToRaise = new List<ParameterChangeLogEntryViewModel>();
            // Only rows that came from live instrument access are re-read. If none of the given
            // rows qualify, null is passed to the task instead of an empty list.
            var identifiersToRead = parameters.Where(x => x.ParameterSource == ParameterSource.LiveAidAccess).Select(x => x.Identifier);
            var getAllDigitalParameterAccessesTask = new TaskReadModeledInstrumentValues(_fittingInstrument.Side, identifiersToRead.Any() ? identifiersToRead.ToList() : null);

            // When the task fails, no row changes and an empty list reaches LogParameterChanges,
            // so nothing is logged or raised.
            if (_fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(getAllDigitalParameterAccessesTask))
            {
                ModeledInstrumentValues digitalParameters = getAllDigitalParameterAccessesTask.Result;

                var timeOfSynchronizationEvent = DateTime.Now;
                foreach (var parameter in digitalParameters)
                {
                    // Returned values with no matching live-access row are ignored, which matters
                    // when null requested every modeled value.
                    var matchingVm = Parameters?.SingleOrDefault(vm => vm.ParameterSource == ParameterSource.LiveAidAccess && vm.Context == parameter.Key.Context && vm.Name == parameter.Key.Name && vm.Index == parameter.Key.Element);
                    if (matchingVm != null)
                    {
                        var originalValue = matchingVm.GetValue();
                        // Acoustic value pairs of double are converted to read-only form before
                        // being set; every other value is passed through as returned.
                        var valueToSet = (parameter.Value is IAcousticValuePair<double> value) ? value.ToReadOnly() : parameter.Value;
                        if (matchingVm.SetValue(valueToSet))
                        {
                            LogParameterChange(matchingVm, originalValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                        }
                    }
                }
            }

            LogParameterChanges(logEntriesToRaise);
        }

        private void SerializationOrchestrator_SerializationTransactionCompleted(object sender, SerializationEventArgs e)
        {
            // One timestamp is shared by every log entry from this transaction.
            var timeOfSynchronizationEvent = DateTime.Now;
            var logEntriesToRaise = new List<ParameterChangeLogEntryViewModel>();

            foreach (var parameter in e.SerializedData)
            {
                // List values map element by element: element i goes to the row with the same
                // identifier and Index i. A three-element list updates rows with Index 0, 1 and 2,
                // and elements with no row are skipped.
                if (parameter.Value is System.Collections.IList parameterValues)
                {
                    for (var index = 0; index < parameterValues.Count; index++)
                    {
                        var matchingVm = Parameters.SingleOrDefault(vm => vm.Identifier == parameter.Key && vm.Index == index);
                        if (matchingVm != null)
                        {
                            var originalValue = matchingVm.GetValue();

                            if (matchingVm.SetValue(parameterValues[index]))
                            {
                                LogParameterChange(matchingVm, originalValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                            }
                        }
                    }
                }
                else
                {
                    // For non-list values, a single matching row takes the value directly, several
                    // rows receive parts of a composite value, and no match leaves the value
                    // unused.
                    var multipleMatchingVms = Parameters.Where(vm => vm.Identifier == parameter.Key).ToArray();

                    if (multipleMatchingVms.Length == 1)
                    {
                        var matchingVm = multipleMatchingVms[0];
                        var originalValue = matchingVm.GetValue();

                        if (matchingVm.SetValue(parameter.Value))
                        {
                            LogParameterChange(matchingVm, originalValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                        }
                    }
                    else if (multipleMatchingVms.Length > 1)
                    {
                        // A multi-tone acoustic pair is spread over its component rows by name
                        // suffix: ".Level" gets a read-only pair of the digital and acoustic
                        // levels, the FrequencyIndex row gets the digital index, and
                        // ".Frequencies" rows get frequencies by Index. Single throws if the level
                        // or frequency-index row is missing or duplicated.
                        if (parameter.Value is ReadOnlyAcousticValuePair<MultiTone> acousticValue)
                        {
                            var levelVm = multipleMatchingVms.Single(pvm => pvm.Name.EndsWith(".Level"));
                            var levelValue = new ReadOnlyAcousticValuePair<double>(AnchoredAcousticProperty.None, acousticValue.DigitalValue.Level, acousticValue.AcousticValue.Level);
                            var originalLevelValue = levelVm.GetValue();
                            if (levelVm.SetValue(levelValue))
                            {
                                LogParameterChange(levelVm, originalLevelValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                            }

                            var frequencyIndexVm = multipleMatchingVms.Single(pvm => pvm.Name.EndsWith("." + nameof(MultiTone.FrequencyIndex)));
                            var originalFrequencyIndexValue = frequencyIndexVm.GetValue();
                            if (frequencyIndexVm.SetValue(acousticValue.DigitalValue.FrequencyIndex))
                            {
                                LogParameterChange(frequencyIndexVm, originalFrequencyIndexValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                            }

                            for (int index = 0; index < acousticValue.DigitalValue.Frequencies.Count; index++)
                            {
                                // A frequency with no row at its index is skipped instead of
                                // failing.
                                var digitalAccessedFrequencies = multipleMatchingVms.SingleOrDefault(pvm => pvm.Name.EndsWith(".Frequencies") && pvm.Index == index);
                                if (digitalAccessedFrequencies != null)
                                {
                                    var originalDigitalAccessedFrequency = digitalAccessedFrequencies.GetValue();
                                    if (digitalAccessedFrequencies.SetValue(acousticValue.DigitalValue.Frequencies[index]))
                                    {
                                        LogParameterChange(digitalAccessedFrequencies, originalDigitalAccessedFrequency, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                                    }
                                }
                            }
                        }
                        else if (parameter.Value is IEnumerable<double> doubleParameterValues)
                        {
                            // Values map by position onto the matching rows in their collection
                            // order; the sequence needs at least as many values as rows, and extra
                            // values are ignored.
                            var valuesArray = doubleParameterValues.ToArray();
                            for (var vmIndex = 0; vmIndex < multipleMatchingVms.Length; vmIndex++)
                            {
                                var matchingVm = multipleMatchingVms[vmIndex];
                                var originalValue = matchingVm.GetValue();
                                if (matchingVm.SetValue(valuesArray[vmIndex]))
                                {
                                    LogParameterChange(matchingVm, originalValue, timeOfSynchronizationEvent, logEntriesToRaise.Add);
                                }
                            }
                        }
                        else
                        {
                            // Any other composite value type throws, which ends processing of this
                            // transaction: later entries are not applied and nothing from it is
                            // logged.
                            throw new NotImplementedException($"Someone needs to adjust this code to handle parameter {parameter.Key.ToString()}, of type {parameter.Value.GetType().Name}");
                        }
                    }
                }
            }

            //// Iterate through all parameters - and reset any changed-state for parameters that have not explicitly been parsed as changed
            foreach (var parameter in Parameters)
            {
                // Rows whose identifier got no log entry in this transaction have HasChanged
                // cleared, including rows changed earlier through the cache or refresh paths. A
                // change to one element keeps the flag as it is on every row sharing that
                // identifier.
                if (logEntriesToRaise.FirstOrDefault(c => c.Identifier == parameter.Identifier) == null)
                {
                    parameter.HasChanged = false;
                }
            }

            LogParameterChanges(logEntriesToRaise);
        }

        private void LogParameterChanges(IEnumerable<ParameterChangeLogEntryViewModel> changes)
        {

            // An empty batch neither touches the log nor raises ParameterValuesChanged.
            if (changes.Any())
            {
                lock (_collectionLock)
                {
                    // Appended under the shared lock so bound views do not read the log while it
                    // grows.
                    ParameterChangeLogEntries.AddRange(changes);
                }

                // Raised outside the lock, once per batch, after all entries are in the log.
                ParameterValuesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LogParameterChange(ParameterViewModel parameterViewModel, object oldValue, DateTime timeOfChange, Action<ParameterChangeLogEntryViewModel> addChange)
        {
            // The new value is read from the row after SetValue, so the entry pairs the captured
            // old value with the current one.
            var parameterChangeLogEntryViewModel =
                new ParameterChangeLogEntryViewModel(
                    timeOfChange,
                    parameterViewModel.Identifier,
                    parameterViewModel.Context,
                    parameterViewModel.Name,
                    parameterViewModel.Index,
                    oldValue,
                    parameterViewModel.GetValue());

            // The callback lets each caller gather entries into its own batch list before
            // LogParameterChanges runs.
            addChange(parameterChangeLogEntryViewModel);
        }

        private static string GetParameterDescription(IDictionary<string, string> parameterDescriptions, string identifier)
        {
            // A name without a description yields an empty string rather than failing.
            if (!parameterDescriptions.TryGetValue(identifier, out var result))
            {
                return string.Empty;
            }

            return result;
        }

        private static void ExecuteExportParameters(IEnumerable<ParameterViewModel> parameters)
        {
            var parametersAsCommaSeparatedValues = GetDelimitedParametersWithHeaders(parameters, ",");
            // The timestamp runs to milliseconds and uses only underscores as separators, so
            // repeated exports get distinct names without characters such as colons.
            var formattedDateTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff", System.Globalization.CultureInfo.CurrentCulture);
            var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"Parameter_Export_{formattedDateTime}.csv");

            // The file is written to the temp folder and left there after it is opened.
            System.IO.File.WriteAllText(filePath, parametersAsCommaSeparatedValues);

            // Shell execution opens the file in whatever program the system associates with the
            // .csv extension.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Gets the parameters as delimited text with headers.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        public static string GetDelimitedParametersWithHeaders(IEnumerable<ParameterViewModel> parameters, string separator)
        {
            // A header row of Context, Name, Index and Value joined by the separator is followed
            // by one line per parameter from ParameterViewModel.ToString(separator); with no
            // parameters the result is the header plus a trailing newline.
            return new StringBuilder()
                .Append(string.Join(separator, new[]
                {
                    "Context",
                    "Name",
                    "Index",
                    "Value"
                }))
                .Append(Environment.NewLine)
                .Append(string.Join(Environment.NewLine, parameters.Select(parameter => parameter.ToString(separator))))
                .ToString();
        }
    }
}
