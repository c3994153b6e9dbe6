/*
 * Shows firmware parameter values for the left and right instruments side by side, keeping for
 * each side a full parameter list, a filtered collection bound to the view, a context list, a
 * search string and refresh/export commands. The full list is built on first read from the virtual
 * aid's serialized values and, in a live fitting, merged with the device cache's values, matched
 * case-insensitively by context and identifier. Serialization-completed and committed-to-device
 * events convert new values into display parameters and merge them into the full list and, in
 * show-only-changes mode, into the displayed collection. Context selection, search and refresh
 * rebuild the displayed collection through the injected dispatcher, and export writes the
 * displayed rows to a CSV file. Descriptions come from a JSON HTTP lookup held in a static
 * dictionary shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Application.TechnicalToolbox.Entity;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.TechnicalToolbox
{
	/// <summary>
	/// Each side-specific member comes as a Left/Right pair with matching logic, so a change to one
	/// side's handling usually has to be repeated for the other.
	/// </summary>
	public class PiccoloFirmwareParametersTabViewModel : SideAwareViewModel
	{
		/// <summary>
		/// Sentinel context: it is the first entry of each context list and the initial selection,
		/// FilterParametersByContext treats it as "show everything", and it can appear in the
		/// export file name.
		/// </summary>
		private const string AllContexts = "All Contexts";

		private readonly ICategorizedLogger _categorizedLogger;

		private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;
		
		/// <summary>
		/// Obtained lazily by LeftSerializationOrchestrator, which also attaches the completion
		/// handler when it first fills this field.
		/// </summary>
		private ISerializationOrchestrator _leftSerializationOrchestrator;

		private ISerializationOrchestrator _rightSerializationOrchestrator;

		/// <summary>
		/// Obtained lazily by LeftReadOnlyParameterCache, which also attaches the
		/// committed-to-device handler when it first fills this field.
		/// </summary>
		private IReadOnlyParameterCache _leftReadOnlyParameterCache;

		private IReadOnlyParameterCache _rightReadOnlyParameterCache;

		/// <summary>
		/// Stays null until AllLeftParameters is first read. After that it grows as events and
		/// device searches add parameters, and it is never rebuilt.
		/// </summary>
		private List<PiccoloDisplayParameter> _allLeftParameters;

		private List<PiccoloDisplayParameter> _allRightParameters;
		private readonly ReadOnlyModeledInstrumentValues _modifiedLeftInstrumentValues = new ReadOnlyModeledInstrumentValues();
		private readonly ReadOnlyModeledInstrumentValues _modifiedRightInstrumentValues = new ReadOnlyModeledInstrumentValues();

		/// <summary>
		/// True while the displayed collection holds the full parameter set. With show-only-changes
		/// on, the first change event clears the display while this is true, so the display then
		/// collects only changed parameters.
		/// </summary>
		private bool AllLeftParametersShown = true;
		private bool AllRightParametersShown = true;

		/// <summary>
		/// Backing fields for show-only-changes mode; the filters are hidden exactly when this mode
		/// is off.
		/// </summary>
		private bool _showOnlyChangesOnLeft;
		private bool _showOnlyChangesOnRight;
		private bool _areLeftFiltersHidden = true;
		private bool _areRightFiltersHidden = true;

		private string _selectedLeftContext;

		private string _selectedRightContext;

		private readonly ObservableCollection<string> _leftContexts = new ObservableCollection<string>();

		private readonly ObservableCollection<string> _rightContexts = new ObservableCollection<string>();

		private ICommand _refreshRightCommand;

		private ICommand _exportRightCommand;

		private ICommand _exportLeftCommand;

		private ICommand _refreshLeftCommand;

		private string _LeftSearchString;

		private string _rightSearchString;

		private IBeginInvoke _beginInvoke;

		/// <summary>
		/// Static, so the first instance to need a description fills it for every later instance.
		/// Null means no lookup has run yet.
		/// </summary>
		private static Dictionary<string, string> _parameterNameToDescription;
	
		public override string Title => "Piccolo Firmware Parameters";


		private ISerializationOrchestrator LeftSerializationOrchestrator
		{
			get
			{
				// Only a valid side gets an orchestrator, otherwise null is returned. Because the
				// field is non-null afterwards, the handler is attached once.
				if (_leftSerializationOrchestrator == null && FittingModel.IsSideValid(Side.Left))
				{
					_leftSerializationOrchestrator = _fittingInstruments.Left.VirtualHearingAid.SerializationOrchestrator;
					_leftSerializationOrchestrator.SerializationTransactionCompleted += OnLeftSerializationTransactionCompleted;
				}

				return _leftSerializationOrchestrator;
			}
		}

		private ISerializationOrchestrator RightSerializationOrchestrator
		{
			get
			{
				if (_rightSerializationOrchestrator == null && FittingModel.IsSideValid(Side.Right))
				{
					_rightSerializationOrchestrator = _fittingInstruments.Right.VirtualHearingAid.SerializationOrchestrator;
					_rightSerializationOrchestrator.SerializationTransactionCompleted += OnRightSerializationTransactionCompleted;
				}

				return _rightSerializationOrchestrator;
			}
		}

		private IReadOnlyParameterCache LeftReadOnlyParameterCache
		{
			get
			{
				if (_leftReadOnlyParameterCache == null && FittingModel.IsSideValid(Side.Left))
				{
					// Walks from the instrument to its firmware control and asks it for the
					// read-only cache component.
					_leftReadOnlyParameterCache = _fittingInstruments.Left?
						.MarketedHearingAidController
						?.HearingAidController
						?.FirmwareControl
						?.GetComponent<IReadOnlyParameterCache>();
					// Subscribing in the getter means committed-to-device events are handled from
					// the first access onward.
					_leftReadOnlyParameterCache.ParameterValuesCommittedToDevice += OnLeftFittingInstrumentCachedParametersChanged;
				}

				return _leftReadOnlyParameterCache;
			}
		}

		private IReadOnlyParameterCache RightReadOnlyParameterCache
		{
			get
			{
				if (_rightReadOnlyParameterCache == null && FittingModel.IsSideValid(Side.Right))
				{
					_rightReadOnlyParameterCache = _fittingInstruments.Right?
						.MarketedHearingAidController
						?.HearingAidController
						?.FirmwareControl
						?.GetComponent<IReadOnlyParameterCache>();
					_rightReadOnlyParameterCache.ParameterValuesCommittedToDevice += OnRightFittingInstrumentCachedParametersChanged;
				}

				return _rightReadOnlyParameterCache;
			}
		}

		public IList<PiccoloDisplayParameter> AllLeftParameters
		{
			get
			{

				// Built once: serialized values first, then live-device cache values merged on
				// top. A live value with the same context and identifier (case-insensitive)
				// overwrites the serialized one through UpdateParameter, and a new one is
				// appended. The merged list is then sorted by context and identifier. With no left
				// instrument it stays an empty, non-null list and is not rebuilt.
				if(_allLeftParameters == null)
                {
					_allLeftParameters = new List<PiccoloDisplayParameter>();
					if (_fittingInstruments.Left != null)
					{
						_allLeftParameters.AddRange(InitializeDisplayParametersFromSerialization(FittingSide.Left));
						UpdateOrAddDisplayedParameterValues(InitializeDisplayParametersFromLiveAid(FittingSide.Left), _allLeftParameters);
						_allLeftParameters = _allLeftParameters.OrderBy(x => x.Context).ThenBy(x => x.Identifier).AsList();
					}
				}
				return _allLeftParameters;
			}
		}

		public IList<PiccoloDisplayParameter> AllRightParameters
		{
			get
			{
				// Same build as the left side: serialized values, then live cache values merged in
				// by context and identifier, then sorted.
				if(_allRightParameters == null)
                {
					_allRightParameters = new List<PiccoloDisplayParameter>();
					if (_fittingInstruments.Right != null) {
						_allRightParameters.AddRange(InitializeDisplayParametersFromSerialization(FittingSide.Right));
						UpdateOrAddDisplayedParameterValues(InitializeDisplayParametersFromLiveAid(FittingSide.Right), _allRightParameters);
						_allRightParameters = _allRightParameters.OrderBy(x => x.Context).ThenBy(x => x.Identifier).AsList();
					}
				}

				return _allRightParameters;
			}
		}

		public bool AreLeftFiltersHidden
		{
			get { return _areLeftFiltersHidden; }
			private set
			{
				_areLeftFiltersHidden = value;

				// Hiding the filters re-assigns the current context so the displayed list is
				// refilled with that context's parameters. Showing them clears the list so that
				// change events can fill it.
				if (value)
					SelectedLeftContext = _selectedLeftContext;
				else
					DisplayedLeftParameters.Clear();

				OnPropertyChanged(nameof(AreLeftFiltersHidden));

			}
		}

		public bool AreRightFiltersHidden
		{
			get { return _areRightFiltersHidden; }
			private set
			{
				_areRightFiltersHidden = value;

				if (value)
					SelectedRightContext = _selectedRightContext;
				else
					DisplayedRightParameters.Clear();

				OnPropertyChanged(nameof(AreRightFiltersHidden));

			}
		}

		public bool ShowOnlyChangesOnLeft
		{
			get { return _showOnlyChangesOnLeft; }
			set
			{
				_showOnlyChangesOnLeft = value;

				// Turning show-only-changes on shows the filters and empties the display; turning
				// it off hides them and restores the context-filtered list.
				AreLeftFiltersHidden = !value;

				OnPropertyChanged(nameof(ShowOnlyChangesOnLeft));
				// Cleared in both directions, so the next change event does not clear the display
				// again until RefreshParameters sets the flag back to true.
				AllLeftParametersShown = false;

			}
		}

		public bool ShowOnlyChangesOnRight
		{
			get { return _showOnlyChangesOnRight; }
			set
			{
				_showOnlyChangesOnRight = value;

				AreRightFiltersHidden = !value;

				OnPropertyChanged(nameof(ShowOnlyChangesOnRight));
				AllRightParametersShown = false;

			}
		}

		public string SelectedLeftContext
		{
			get => _selectedLeftContext;
			set
			{
				_selectedLeftContext = value;
				// Reading AllLeftParameters here triggers the lazy build, so the first assignment
				// in the constructor loads the left side's parameters.
				FilterParametersByContext(_selectedLeftContext, AllLeftParameters, DisplayedLeftParameters);
				OnPropertyChanged(nameof(SelectedLeftContext));
			}
		}

		public string SelectedRightContext
		{
			get => _selectedRightContext;
			set
			{
				_selectedRightContext = value;
				FilterParametersByContext(_selectedRightContext, AllRightParameters, DisplayedRightParameters);
				OnPropertyChanged(nameof(SelectedRightContext));
			}
		}

		public ObservableCollection<string> LeftContexts
		{
			get
			{
				// Filled only on first read: the sentinel, then each distinct context of the full
				// list. Contexts that events add later are not appended because the collection is
				// then non-empty.
				if (!_leftContexts.Any())
				{
					_leftContexts.Add(AllContexts);
					foreach (var context in AllLeftParameters.Select(param => param.Context).ToHashSet())
					{
						_leftContexts.Add(context);
					}
				}
				return _leftContexts;
			}
		}

		public ObservableCollection<string> RightContexts
		{
			get
			{
				// Filled once, like LeftContexts: the sentinel, then each distinct context of the
				// right full list.
				if (!_rightContexts.Any())
				{
					_rightContexts.Add(AllContexts);
					foreach (var context in AllRightParameters.Select(param => param.Context).ToHashSet())
					{
						_rightContexts.Add(context);
					}
				}
				return _rightContexts;
			}
		}

		/// <summary>
		/// Holds the same instances as the full list, so updating a full-list entry also changes
		/// the displayed row.
		/// </summary>
		public ObservableCollection<PiccoloDisplayParameter> DisplayedLeftParameters { get; } =
			new ObservableCollection<PiccoloDisplayParameter>();

		public ObservableCollection<PiccoloDisplayParameter> DisplayedRightParameters { get; } =
			new ObservableCollection<PiccoloDisplayParameter>();

		/// <summary>
		/// Set by every search and cleared by ResetFilter, which only re-applies the context filter
		/// while this is true.
		/// </summary>
		public bool IsFilterApplied { get; private set; }

		public FirmwareParametersLogViewModel LoggingViewModel { get; }

		/// <summary>
		/// Each command is created on first read and then cached in its backing field.
		/// </summary>
		public ICommand RefreshRightCommand =>
			_refreshRightCommand ?? (_refreshRightCommand = new DelegateCommand(parameter =>
			{
				RefreshParameters(FittingSide.Right);
			}));

		public ICommand ExportRightCommand =>
			_exportRightCommand ?? (_exportRightCommand = new DelegateCommand(parameter =>
			{
				ExportParameters(DisplayedRightParameters, FittingSide.Right, SelectedRightContext);
			}));

		public ICommand ExportLeftCommand =>
			_exportLeftCommand ?? (_exportLeftCommand = new DelegateCommand(parameter =>
			{
				ExportParameters(DisplayedLeftParameters, FittingSide.Left, SelectedLeftContext);
			}));

		public ICommand RefreshLeftCommand =>
			_refreshLeftCommand ?? (_refreshLeftCommand = new DelegateCommand(parameter =>
			{
				RefreshParameters(FittingSide.Left);
			}));

		public string LeftSearchString
		{
			get { return _LeftSearchString; }
			set
			{
				_LeftSearchString = value;
				// The setter blocks until filtering ends, which can include a read from the live
				// device when nothing matches locally.
				FilterParametersBySearchStringAsync(AllLeftParameters, DisplayedLeftParameters, FittingSide.Left, _LeftSearchString).AwaitSynchronously();
				OnPropertyChanged(nameof(LeftSearchString));
			}
		}

		public string RightSearchString
		{
			get { return _rightSearchString; }
			set
			{
				_rightSearchString = value;
				FilterParametersBySearchStringAsync(AllRightParameters, DisplayedRightParameters, FittingSide.Right, _rightSearchString).AwaitSynchronously();
				OnPropertyChanged(nameof(RightSearchString));
			}
		}

		/// <summary>
		/// Assigning the sentinel contexts reads both full lists, so construction already
		/// serializes each aid and reads the live caches, then fills both displayed collections.
		/// </summary>
		public PiccoloFirmwareParametersTabViewModel(IBeginInvoke beginInvoke, FittingModel fittingModel) : base(fittingModel)
		{
			_beginInvoke = beginInvoke;
			_categorizedLogger = Logger.Common().BindCategory(this);
			_fittingInstruments = FittingModel.FittingInstruments;
			LoggingViewModel = new FirmwareParametersLogViewModel(_fittingInstruments);

			SelectedLeftContext = AllContexts;
			SelectedRightContext = AllContexts;
		}

		/// <summary>
		/// Detaches the handlers from the orchestrators and caches, then disposes the log view
		/// model.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The orchestrators are read through their properties, which fetch and subscribe them
			// if that has not happened yet, before the handler is removed.
			if (LeftSerializationOrchestrator != null)
			{
				LeftSerializationOrchestrator.SerializationTransactionCompleted -= OnLeftSerializationTransactionCompleted;
			}

			if (RightSerializationOrchestrator != null)
			{
				RightSerializationOrchestrator.SerializationTransactionCompleted -= OnRightSerializationTransactionCompleted;
			}

			if (_leftReadOnlyParameterCache != null)
			{
				_leftReadOnlyParameterCache.ParameterValuesCommittedToDevice -= OnLeftFittingInstrumentCachedParametersChanged;
			}

			if (_rightReadOnlyParameterCache != null)
			{
				_rightReadOnlyParameterCache.ParameterValuesCommittedToDevice -= OnRightFittingInstrumentCachedParametersChanged;
			}
			LoggingViewModel.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Matches the search text against each identifier and non-null description. Matches are
		/// shown if there are any, or if the instrument cannot be reached. Otherwise the matching
		/// names are read from the device, added to the full list and shown.
		/// </summary>
		public async Task FilterParametersBySearchStringAsync(IList<PiccoloDisplayParameter> allParameters,
			ObservableCollection<PiccoloDisplayParameter> displayedParameters, FittingSide side, string searchString)
		{
			var filteredParameters = allParameters.AsEnumerable()
				.Where(param => param.Identifier.IsPartialMatch(searchString) ||
								(param.Description != null && param.Description.IsPartialMatch(searchString)));
			// The instrument pair is indexed by side, so one method serves both columns.
			bool canCommunicateWithLiveInstrument = _fittingInstruments[side].CanCommunicateWithLiveInstrument;

			// Example: with a live instrument connected, a text that matches no known parameter
			// goes to the device read; without a connection the displayed list simply becomes
			// empty.
			if (filteredParameters.Any() || !canCommunicateWithLiveInstrument) {
				ClearDestinationAndCopy(filteredParameters, displayedParameters);
			}
			else if (canCommunicateWithLiveInstrument)
			{
				// ConfigureAwait(false) lets the rest run off the calling context;
				// ClearDestinationAndCopy still marshals the collection change through the
				// dispatcher.
				DigitalInstrumentValues parameters = await FetchParametersFromDpaAsync(searchString, side).ConfigureAwait(false);

				// These parameters are flagged as retrieved from the live device.
				var filteredParams = ToDisplayParameters(parameters, side, true)
					.ToList();

				// Adding device results to the full list lets later context filters and searches
				// find them without another device read.
				AddParameterToAllParameters(filteredParams, allParameters);
				ClearDestinationAndCopy(filteredParams, displayedParameters);
			}
			// Set on every branch, including an empty result.
			IsFilterApplied = true;
		}

		private async Task<DigitalInstrumentValues> FetchParametersFromDpaAsync(string searchString, FittingSide side)
		{
			// Only simple parameter names offered by the device's digital parameter access are
			// considered, filtered by the same partial match as the local search.
			var digitalParameterAccess = _fittingInstruments[side].MarketedHearingAidController.HearingAidController
				.GetComponent<IDigitalParameterAccess>();
			var availableParams = digitalParameterAccess.AvailableSimpleParameterNames
				.Where(param => param.Name.IsPartialMatch(searchString));
			return await digitalParameterAccess.ReadValuesAsync(availableParams, true, true).ConfigureAwait(false);
		}

		/// <summary>
		/// Acts as a toggle per side: a non-empty display is cleared, and an empty one is refilled
		/// with every known parameter. Pressing it twice therefore restores the full list.
		/// </summary>
		public void RefreshParameters(FittingSide side)
		{
			if (side == FittingSide.Left)
			{
				if (DisplayedLeftParameters.Any())
				{
					DisplayedLeftParameters.Clear();
					AllLeftParametersShown = false;
				}
				else
				{
					// Into an empty collection every parameter is appended in the full list's
					// context/identifier order.
					UpdateOrAddDisplayedParameterValues(AllLeftParameters, DisplayedLeftParameters);
					AllLeftParametersShown = true;
				}
			}
			else if (side == FittingSide.Right)
			{
				if (DisplayedRightParameters.Any())
				{
					DisplayedRightParameters.Clear();
					AllRightParametersShown = false;
				}
				else
				{

					UpdateOrAddDisplayedParameterValues(AllRightParameters, DisplayedRightParameters);
					AllRightParametersShown = true;
				}
			}
		}

		private void ExportParameters(IEnumerable<PiccoloDisplayParameter> parameters, FittingSide side, string selectedContext)
		{
			// The suggested name joins a second-resolution timestamp, the selected context and the
			// side, for example "<timestamp>_All Contexts_Left".
			var dialog = new SaveFileDialog()
			{
				DefaultExt = "csv",
				FileName = $"{DateTime.Now:yyyy_MM_dd_HH_mm_ss}_{selectedContext}_{side}",
				Filter = "CSV|*.csv",
				Title = "Select an export file",
				ValidateNames = true
			};

			// ShowDialog returns a nullable bool, and a null result counts as cancel.
			bool isDialogResultTrue = dialog.ShowDialog() ?? false;

			if (!isDialogResultTrue)
				return;

			// Rows have five columns (context, identifier, element index, digital value, acoustic
			// value) and no header row.
			var linesToWrite = new List<string>();

			foreach (var param in parameters)
			{
				if (param.HasElements)
				{
					foreach (var element in param.Elements)
					{
						// One row is written per element with that element's index, digital value
						// and acoustic value. Invariant formatting
						// keeps decimal points independent of the PC's culture.
						linesToWrite.Add(FormattableString.Invariant($"{param.Context},{param.Identifier},{element.Index},{element.DigitalValue},{element.AcousticValue}"));
					}
				}
				else
				{
					// Scalar parameters are written as a single row with index 0. Numbers are written
					// in the invariant culture, other values as they are shown.
					linesToWrite.Add(FormattableString.Invariant($"{param.Context},{param.Identifier},0,{(param.DigitalValue is IFormattable ? param.DigitalValue : param.DigitalValueFormattedString)},{(param.AcousticValue is IFormattable ? param.AcousticValue : param.AcousticValueFormattedString)}"));
				}
			}

			// An existing file at the chosen path is overwritten.
			File.WriteAllLines(dialog.FileName, linesToWrite);
		}

		/// <summary>
		/// Restores the context-filtered view after a search. Without an applied search it only
		/// clears the flag.
		/// </summary>
		public void ResetFilter(FittingSide side)
		{
			if (IsFilterApplied)
			{
				if (side == FittingSide.Left)
				{
					FilterParametersByContext(SelectedLeftContext, AllLeftParameters, DisplayedLeftParameters);
				}
				else if (side == FittingSide.Right)
				{
					FilterParametersByContext(SelectedRightContext, AllRightParameters, DisplayedRightParameters);
				}
			}

			IsFilterApplied = false;
		}

		/// <summary>
		/// Handles the left orchestrator's serialization event.
		/// </summary>
		private void OnLeftSerializationTransactionCompleted(object sender, SerializationEventArgs e)
		{
			// In show-only-changes mode the first change after the full list was shown empties the
			// display, so it afterwards lists only parameters touched by events.
			if (ShowOnlyChangesOnLeft && AllLeftParametersShown)
			{
				DisplayedLeftParameters.Clear();
				AllLeftParametersShown = false;
			}

			UpdateDisplayedParameters(e.SerializedData, FittingSide.Left,
				ShowOnlyChangesOnLeft, AllLeftParameters, DisplayedLeftParameters);
		}

		private void OnRightSerializationTransactionCompleted(object sender, SerializationEventArgs e)
		{
			if (ShowOnlyChangesOnRight && AllRightParametersShown)
			{
				DisplayedRightParameters.Clear();
				AllRightParametersShown = false;
			}

			UpdateDisplayedParameters(e.SerializedData, FittingSide.Right,
				ShowOnlyChangesOnRight, AllRightParameters, DisplayedRightParameters);
		}

		private void OnLeftFittingInstrumentCachedParametersChanged(object sender, EventArgs args)
		{
			if (ShowOnlyChangesOnLeft && AllLeftParametersShown)
			{
				DisplayedLeftParameters.Clear();
				AllLeftParametersShown = false;
			}

			// Reads the values pending on the cache that raised the event, with element-level
			// parameters expanded.
			InstrumentValues modifiedValues = GetPendingParameterValues(sender as IReadOnlyParameterCache, FittingSide.Left);

			UpdateDisplayedParameters(modifiedValues, FittingSide.Left, ShowOnlyChangesOnLeft, AllLeftParameters, DisplayedLeftParameters);
		}

		private void OnRightFittingInstrumentCachedParametersChanged(object sender, EventArgs args)
		{
			if (ShowOnlyChangesOnRight && AllRightParametersShown)
			{
				DisplayedRightParameters.Clear();
				AllRightParametersShown = false;
			}

			InstrumentValues modifiedValues = GetPendingParameterValues(sender as IReadOnlyParameterCache, FittingSide.Right);

			UpdateDisplayedParameters(modifiedValues, FittingSide.Right, ShowOnlyChangesOnRight, AllRightParameters, DisplayedRightParameters);
		}

		/// <summary>
		/// This function will make sure the correct data is handled when element based parameters are detected. It will retrieve
		/// the element level information from the current parameter cache, replace the aggregated level information and return
		/// the combined result.
		/// </summary>
		/// <param name="readOnlyParameterCache">Contains information about parameters that contain overlays.</param>
		/// <param name="side">The fitting side we are dealing with.</param>
		/// <returns>The combined result of parameters where element based parameters have been converted to contain all known elements.</returns>
		private InstrumentValues GetPendingParameterValues(IReadOnlyParameterCache readOnlyParameterCache, FittingSide side)
		{
			// Pending values are the overlay that was just committed, and they may hold only some
			// elements of an element-based parameter.
			var overlayedParameterValues = readOnlyParameterCache.GetPendingParameterValues();

			// Get information about the parameters that have a element level overlay based translation.
			var elementBasedParametersWithTranslation = new HashSet<ParameterIdentifier>((side == FittingSide.Left ? AllLeftParameters : AllRightParameters).Where(x => x.HasElements && x.Elements.Any(el => el?.AcousticValue != null && el?.DigitalValue != null)).Select(x => new ParameterIdentifier(x.Context, x.Identifier)));

			// Collect information about the element based parameters that we need to convert.
			var elementBasedParametersToUpdate = overlayedParameterValues.Where(x => x.Key.Element != null && elementBasedParametersWithTranslation
				.Contains(new ParameterIdentifier(x.Key.Context, x.Key.Name))).ToList();

			// If there are no parameters that need to have data replaced, we can return the pending parameter values as is.
			if (elementBasedParametersToUpdate.Count == 0)
				return overlayedParameterValues;

			// Retrieve parameters that contain all elements from the cache.
			var cachedParameterValues = readOnlyParameterCache.GetCachedParameterValues();

			// Replace the aggregated element based parameter values with the values that have different values for each element.
			foreach (var parameterGroup in elementBasedParametersToUpdate.GroupBy(x => new ParameterIdentifier(x.Key.Context, x.Key.Name)))
			{
				// Example: if Context/Gain has pending entries for elements 0 and 3, both are
				// removed here and replaced below by one entry carrying every element from the
				// cache.
				foreach (var pendingParam in parameterGroup)
				{
					// Remove existing pending value that is missing element level data. We will replace the value info with the cached parameter information.
					overlayedParameterValues.Remove(pendingParam.Key);
				}

				// The entry is keyed by context and name only, so the merged result has one
				// whole-parameter value for each such group.
				overlayedParameterValues.Add(parameterGroup.Key, cachedParameterValues[parameterGroup.Key]);
			}

			// Return the merged result of the pending parameter values and the parameter values that contain all elements.
			return overlayedParameterValues;
		}

		/// <summary>
		/// Returns an empty sequence when the side has no virtual aid.
		/// </summary>
		private IEnumerable<PiccoloDisplayParameter> InitializeDisplayParametersFromSerialization(FittingSide side)
		{
			if (_fittingInstruments[side].VirtualHearingAid == null)
				return Enumerable.Empty<PiccoloDisplayParameter>();

			// Reading the property also subscribes to this side's serialization events if that has
			// not happened yet.
			ISerializationOrchestrator serializationOrchestrator = side == FittingSide.Left ? LeftSerializationOrchestrator : RightSerializationOrchestrator;

			// Serialization leaves out the values not written to an aid, giving the saved fitting's
			// values.
			return ToDisplayParameters(serializationOrchestrator.Serialize(includeValuesNotToBeWrittenToAnAid: false), side).ToList();
		}

		/// <summary>
		/// Reads the live device cache only when the instrument is in a live fitting.
		/// </summary>
		private IEnumerable<PiccoloDisplayParameter> InitializeDisplayParametersFromLiveAid(FittingSide side)
		{
			bool? isLiveFitting = _fittingInstruments[side]?
				.MarketedHearingAidController?
				.HearingAidController?
				.IsLiveFitting;

			// Null anywhere in the chain yields null, and null ?? true returns empty, as does a
			// false flag; only a true flag continues.
			if (!isLiveFitting ?? true)
				return Enumerable.Empty<PiccoloDisplayParameter>();

			// Values from the device cache are flagged as retrieved from the live device.
			return ToDisplayParameters(
				side == FittingSide.Left
					? LeftReadOnlyParameterCache.GetCachedParameterValues()
					: RightReadOnlyParameterCache.GetCachedParameterValues(), side, true);
		}

		/// <summary>
		/// Turns each key/value pair into one display parameter. Single values become scalar
		/// parameters, and enumerable values become parameters with indexed elements. The result is
		/// sorted by context, then identifier.
		/// </summary>
		private List<PiccoloDisplayParameter> ToDisplayParameters(
			InstrumentValues instrumentValues,
			ICategorizedLogger logger,
			IElectroAcousticModel eaModel,
			FittingSide side,
			bool retrievedFromLiveDevice = false,
			bool areParametersEditable = false)
		{
			var displayParams = new List<PiccoloDisplayParameter>();

			var acousticValuePairGenerator = eaModel.GetComponent<IAcousticValuePairGenerator>();
			foreach (var valuePair in instrumentValues)
			{
				var parameterName = valuePair.Key;
				var paramValue = valuePair.Value;
				PiccoloDisplayParameter displayParameter;

				// Strings are enumerable (of chars), so they are excluded explicitly to keep them
				// scalar.
				if (paramValue is not IEnumerable paramValues || paramValue is string)
				{
					displayParameter = new PiccoloDisplayParameter()
					{
						Context = parameterName.Context,
						Identifier = parameterName.Name,
						IsEditable = areParametersEditable,
						Description = GetParameterDescription(parameterName.Name),
						RetrievedFromLiveDevice = retrievedFromLiveDevice
					};

					// An element-specific key is shown as its own row, with the element appended
					// to the identifier after a dot.
					if (parameterName.Element != null)
						displayParameter.Identifier += $".{parameterName.Element}";

					// A value that already carries its acoustic pair is used as is. Otherwise the
					// EA model's generator translates it, and if no pair results only the digital
					// value's text is shown.
					if (paramValue is IReadOnlyAcousticValuePair avp)
					{
						displayParameter.DigitalValue = avp.DigitalValue;
						displayParameter.AcousticValue = avp.AcousticValue;
					}
					else
					{
						var pair = acousticValuePairGenerator.GenerateAcousticValuePairFromDigital(eaModel, parameterName, paramValue) as IAcousticValuePair;
						if (pair != null)
						{
							displayParameter.DigitalValue = pair.DigitalValue;
							displayParameter.AcousticValue = pair.AcousticValue;
						}
						else
						{
							displayParameter.DigitalValue = paramValue.ToString();
						}
					}
				}
				else
				{
					displayParameter = new PiccoloDisplayParameter()
					{
						Context = parameterName.Context,
						Identifier = parameterName.Name,
						IsEditable = areParametersEditable,
						Description = GetParameterDescription(parameterName.Name),
						RetrievedFromLiveDevice = retrievedFromLiveDevice
					};

					// The sequence is not materialized, so it is enumerated again by
					// FirstOrDefault and by SetElements.
					var values = paramValues.Cast<object>();

					// Retrieve the acoustic translations for the digital values when possible.
					if (values.FirstOrDefault() is not IReadOnlyAcousticValuePair)
						values = (acousticValuePairGenerator.GenerateAcousticValuePairFromDigital(eaModel, parameterName.Name, values) as IEnumerable)?.Cast<IAcousticValuePair>().Select(avp => avp.ToReadOnly()) ?? values;
					// Elements are numbered from 0 in sequence order.
					SetElements(displayParameter.Elements, values);
				}

				displayParams.Add(displayParameter);
			}

			// Sorted so that callers can append the results without sorting them again.
			return displayParams.OrderBy(x => x.Context).ThenBy(x => x.Identifier).ToList();
		}



		/// <summary>
		/// Handles the data given from a fitting instruments serialization event. 
		/// The data is collected and converted into a displayable parameter, and then added or updated in the collection of fitting parameters.
		/// </summary>
		/// <param name="modifiedInstrumentValues">The new instrument values that need to be added or updated.</param>
		/// <param name="side">The side of the fitting instruments to handle.</param>
		/// <param name="showOnlyChanges">Setting for if the instrument should only show changed values.</param>
		/// <param name="allDisplayParameters">A collection of display parameters to add changed values to.</param>
		/// <param name="displayedParameters">A collection of filtered parameters to update if a value was changed.</param>
		private void UpdateDisplayedParameters(InstrumentValues modifiedInstrumentValues, FittingSide side, bool showOnlyChanges, ICollection<PiccoloDisplayParameter> allDisplayParameters, ObservableCollection<PiccoloDisplayParameter> displayedParameters)
		{
			// The conversion runs on the calling thread; only the merge into the collections goes
			// through the dispatcher.
			var updatedParameters = ToDisplayParameters(modifiedInstrumentValues, side)
				.ToList();
			_beginInvoke.InvokeNow(() =>
			{
				// The full list is always updated first. Then show-only-changes adds or updates
				// the changed entries in the display, and otherwise the full-list entries are
				// updated in place, which changes the displayed instances they share.
				AddParameterToAllParameters(updatedParameters, allDisplayParameters);

				if (showOnlyChanges)
				{
					UpdateOrAddDisplayedParameterValues(updatedParameters, displayedParameters);
				}
				else
				{
					// First cannot fail here because AddParameterToAllParameters has just ensured
					// a matching entry for each updated parameter.
					UpdateDisplayedParameterValues(updatedParameters, allDisplayParameters);
				}
			});
		}

		private void AddParameterToAllParameters(IEnumerable<PiccoloDisplayParameter> parameters, ICollection<PiccoloDisplayParameter> allParameters)
		{
			foreach (var possibleNewParameter in parameters)
			{
				// Context and identifier are compared case-insensitively. New parameters are
				// appended unsorted, and the displayed copies are re-sorted when rebuilt.
				var foundParameter = allParameters.FirstOrDefault(parameter =>
					parameter.Identifier.Equals(possibleNewParameter.Identifier, StringComparison.OrdinalIgnoreCase) &&
					parameter.Context.Equals(possibleNewParameter.Context, StringComparison.OrdinalIgnoreCase));

				if (foundParameter is null)
				{
					allParameters.Add(possibleNewParameter);
				}
				else
                {
					UpdateParameter(foundParameter, possibleNewParameter);
                }
			}
		}

		private void UpdateDisplayedParameterValues(IEnumerable<PiccoloDisplayParameter> updatedParameters, ICollection<PiccoloDisplayParameter> displayedParameters)
		{
			foreach (var updatedParameter in updatedParameters)
			{
				// First throws when no match exists, so every parameter passed in must already be
				// in the target collection.
				var displayedParameter = displayedParameters.First(parameter =>
					parameter.Identifier.Equals(updatedParameter.Identifier, StringComparison.OrdinalIgnoreCase) &&
					parameter.Context.Equals(updatedParameter.Context, StringComparison.OrdinalIgnoreCase));

				UpdateParameter(displayedParameter, updatedParameter);
			}
		}

		/// <summary>
		/// Copies the top-level values. For element parameters it then resizes the target's
		/// elements to the new count and copies each element's values. Example: 3 elements updated
		/// with 5 gets new elements with indices 3 and 4, and 5 updated with 2 drops indices 4, 3
		/// and 2 from the end.
		/// </summary>
		private void UpdateParameter(PiccoloDisplayParameter displayedParameter, PiccoloDisplayParameter updatedParameter)
		{
			displayedParameter.DigitalValue = updatedParameter.DigitalValue;
			displayedParameter.AcousticValue = updatedParameter.AcousticValue;
			// Scalar targets stop here, so their live-device flag is not updated.
			if (!displayedParameter.HasElements)
				return;

			_beginInvoke.InvokeNow(() =>
			{
				while (displayedParameter.Elements.Count > updatedParameter.Elements.Count)
				{
					displayedParameter.Elements.RemoveAt(displayedParameter.Elements.Count - 1);
				}

				while (displayedParameter.Elements.Count < updatedParameter.Elements.Count)
				{
					// The new element's index equals its position, which the copy loop below
					// relies on.
					displayedParameter.Elements.Add(new PiccoloDisplayParameterElement { Index = displayedParameter.Elements.Count });
				}

				foreach (var element in displayedParameter.Elements)
				{
					// Lookup by Index works because, after resizing, indices run 0..count-1 and
					// match the updated parameter's positions.
					element.DigitalValue = updatedParameter.Elements[element.Index].DigitalValue;
					element.AcousticValue = updatedParameter.Elements[element.Index].AcousticValue;
				}

				// The live-device flag is sticky: once true it stays true.
				displayedParameter.RetrievedFromLiveDevice = updatedParameter.RetrievedFromLiveDevice || displayedParameter.RetrievedFromLiveDevice;
			});
		}

		/// <summary>
		/// Like UpdateDisplayedParameterValues, but a parameter with no case-insensitive
		/// context/identifier match is appended instead of causing an exception.
		/// </summary>
		private void UpdateOrAddDisplayedParameterValues(IEnumerable<PiccoloDisplayParameter> updatedParameters, ICollection<PiccoloDisplayParameter> displayedParameters)
		{
			foreach (var updatedParameter in updatedParameters)
			{
				var displayedParameter = displayedParameters.FirstOrDefault(parameter =>
					parameter.Identifier.Equals(updatedParameter.Identifier, StringComparison.OrdinalIgnoreCase) &&
					parameter.Context.Equals(updatedParameter.Context, StringComparison.OrdinalIgnoreCase));

				if (displayedParameter is not null)
				{
					UpdateParameter(displayedParameter, updatedParameter);
				}
				else
				{
					displayedParameters.Add(updatedParameter);
				}
			}
		}

		/// <summary>
		/// The sentinel keeps every non-null parameter; any other context keeps parameters whose
		/// context equals it exactly, case-sensitive.
		/// </summary>
		private void FilterParametersByContext(string context, IList<PiccoloDisplayParameter> source,
			ObservableCollection<PiccoloDisplayParameter> destination)
		{
			Func<PiccoloDisplayParameter, bool> predicate = context.Equals(AllContexts)
				? s => s is not null
				: s => s.Context.Equals(context);

			var filtered = source.Where(predicate);
			ClearDestinationAndCopy(filtered, destination);
		}

		/// <summary>
		/// Resolves the side's EA model and delegates to the conversion overload. No virtual aid
		/// yields an empty result.
		/// </summary>
		private IEnumerable<PiccoloDisplayParameter> ToDisplayParameters(InstrumentValues instrumentValues, FittingSide side,
			bool retrievedFromLiveDevice = false, bool areParametersEditable = false)
		{
			var fittingInstument = _fittingInstruments[side];
			if (fittingInstument.VirtualHearingAid == null)
				return Enumerable.Empty<PiccoloDisplayParameter>();
			var eaModel = fittingInstument.VirtualHearingAid.ElectroAcousticModel;
			return ToDisplayParameters(instrumentValues, _categorizedLogger, eaModel, side, retrievedFromLiveDevice, areParametersEditable);
		}

		/// <summary>
		/// Appends one element per value, indexed from 0, splitting acoustic pairs into their
		/// digital and acoustic parts.
		/// </summary>
		private static void SetElements(ObservableCollection<PiccoloDisplayParameterElement> elements, IEnumerable<object> values)
		{
			int index = 0;
			foreach (var value in values)
			{
				var displayElement = new PiccoloDisplayParameterElement { Index = index };
				if (value is IReadOnlyAcousticValuePair avp)
				{
					displayElement.DigitalValue = avp.DigitalValue;
					displayElement.AcousticValue = avp.AcousticValue;
				}
				else
				{
					displayElement.DigitalValue = value;
				}
				elements.Add(displayElement);
				index++;
			}
		}

		/// <summary>
		/// Runs on the dispatcher. The source is often a deferred LINQ query over the full list, so
		/// filtering and sorting run inside this call, after the previous contents are cleared.
		/// </summary>
		private void ClearDestinationAndCopy(IEnumerable<PiccoloDisplayParameter> source,
			ObservableCollection<PiccoloDisplayParameter> destination)
		{
			_beginInvoke.InvokeNow(() =>
			{
				source = source
					.OrderBy(x => x.Context)
					.ThenBy(x => x.Identifier);
				destination.Clear();
				foreach (var item in source)
				{
					destination.Add(item);
				}
			});
		}


		/// <summary>
		/// This function looks up the provided parameter name within the description dictionary, and returns the corresponding description.
		/// </summary>
		/// <param name="parameterName">The parameter name to look up.</param>
		/// <returns>The corresponding Melverex description if a match is found. Otherwise, returns a fallback message.</returns>
		private string GetParameterDescription(string parameterName)
		{
			// The first lookup triggers the HTTP fetch through ParameterNameToDescription. Names
			// not found get the placeholder text below.
			if (ParameterNameToDescription.TryGetValue(parameterName, out var description))
			{
				return description;
			}
			else
			{
				return "<Could not retrieve parameter description from Melverex EndPoint>";
			}
		}

		/// <summary>
		/// This function retrieves a firmware configuration version from the Melverex EndPoint in Json format then converts it
		/// into a Dictionary using the parameter_name as the key and description as the value.
		/// </summary>
		/// <param name="fwconfig">The firmware configuration version to return the descriptions for.</param>
		/// <returns>A Dictionary where the key is the parameter name and the value is a description.</returns>
		private Dictionary<string, string> GetParameterDescriptions(string fwconfig)
		{
			// The static field is assigned before the fetch. On any exception the entries added so
			// far (possibly none) are returned and kept, and no retry follows because the field is
			// then non-null.
			try
			{
				_parameterNameToDescription = new Dictionary<string, string>();
				// The firmware configuration version is passed as the fwconfig query parameter.
				foreach (var item in GetJsonHttpResponse("https://parameters.example/api/v0/lpi-parameter-search/get-descriptions?fwconfig=" + fwconfig))
				{
					// Each JSON item needs name and description fields. A duplicate name keeps the
					// last description.
					_parameterNameToDescription[(string)item.name] = (string)item.description;
				}
			}
			catch { }

			return _parameterNameToDescription;
		}

		/// <summary>
		/// Gets the FW Configuration Version to be used for selecting the parameter description dictionary. If a dictionary has already been created, it will discard
		/// the fitting instrument versions and use the dictionary as is.
		/// </summary>
		private Dictionary<string, string> ParameterNameToDescription
		{
			get
			{
				if (_parameterNameToDescription == null)
				{
					// The left aid's version is preferred; the right one is used when the left
					// instrument or its virtual aid is null.
					string fwConfigVersion = _fittingInstruments.Left?.VirtualHearingAid?.FirmwareConfigurationVersion.ToString() ?? _fittingInstruments.Right.VirtualHearingAid.FirmwareConfigurationVersion.ToString();

					_parameterNameToDescription = GetParameterDescriptions(fwConfigVersion);
				}
				return _parameterNameToDescription;
			}
		}

		/// <summary>
		/// Returns the json data from a GET REST operation from a URI
		/// </summary>
		/// <param name="uri">The URI end point to be accessed. </param>
		/// <returns>A json object dictionary. </returns>
		private static dynamic GetJsonHttpResponse(string uri)
		{
			// The request authenticates with the current user's default credentials, and the
			// .Result calls block until the response and body arrive.
			HttpClientHandler handler = new HttpClientHandler();
			handler.UseDefaultCredentials = true;
			using (HttpClient client = new HttpClient(handler))
			using (HttpResponseMessage response = client.GetAsync(uri).Result)
			{
				// A non-success status throws, and GetParameterDescriptions catches the exception.
				response.EnsureSuccessStatusCode();
				// Untyped deserialization returns a JSON token, which is returned as dynamic so
				// the caller can iterate its items and read fields by name.
				return JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
			}
		}
	}
}
