/*
 * Presents one ear's product choices in the product simulation detail view and keeps them in step
 * with a ProductSelectionSide. The constructor subscribes to the side's list-change events, and
 * each event rebuilds only the affected list of option wrappers, matrices or firmware entries;
 * Refresh rebuilds all of them in one pass. Selections made through the bindable properties are
 * written back to the underlying inputs and re-announced through this class's own events for the
 * parent DetailViewModel and other listeners. Matrix selection flows in both directions, so
 * per-side flags keep the two directions from feeding each other, and the parent's
 * PreventSideLinking is raised while matrix changes start here. Dispose undoes every subscription
 * and disposes the option wrappers.
 */
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.ProductSelection;
using ProFit.ProductSelection.Data;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using SelectionInput = ProFit.ProductSelection.SelectionInput;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    /// <summary>
    /// Serves a single side; the left/right members follow Side and return null for a side this
    /// instance does not include.
    /// </summary>
    public class ProductSelectionSideViewModel : PropertyChangedViewModel, IDisposable
    {
        #region Private Fields

        private readonly DetailViewModel _parentVM;
        private readonly ProductSelectionSide _productSelectionSide;
        /// <summary>
        /// Created in the constructor only if Side includes the left ear, so it stays null
        /// otherwise; every use checks for null or for Side first.
        /// </summary>
        private readonly SelectionCollection<KeyValuePair<string, SelectionMatrix2>> _leftMatrices;
        /// <summary>
        /// Right-ear counterpart of _leftMatrices, null unless Side includes Right.
        /// </summary>
        private readonly SelectionCollection<KeyValuePair<string, SelectionMatrix2>> _rightMatrices;
        /// <summary>
        /// Created lazily on the first left matrix selection change and refilled on each later one,
        /// so LeftFirmwareConfigs is null until then.
        /// </summary>
        private SelectionCollection<KeyValuePair<string, FirmwareConfigurationVersion>> _leftFirmwareConfigs;
        private SelectionCollection<KeyValuePair<string, FirmwareConfigurationVersion>> _rightFirmwareConfigs;
        /// <summary>
        /// The option lists are rebuilt in place rather than replaced, so the collection instances
        /// stay the same; old wrappers are disposed before each rebuild.
        /// </summary>
        private readonly ObservableCollectionEx<ISelectionInputWrapper> _circuitOptions = new ObservableCollectionEx<ISelectionInputWrapper>();
        private readonly ObservableCollectionEx<ISelectionInputWrapper> _styleOptions = new ObservableCollectionEx<ISelectionInputWrapper>();
        private readonly ObservableCollectionEx<ISelectionInputWrapper> _userOptions = new ObservableCollectionEx<ISelectionInputWrapper>();
        private readonly ObservableCollectionEx<ISelectionInputWrapper> _ricReceiverOptions = new ObservableCollectionEx<ISelectionInputWrapper>();
        private readonly ObservableCollectionEx<string> _productFeatures = new ObservableCollectionEx<string>();
        private SimulateProductsAudiogramViewModel _audiogramViewModel;
        private bool _isDisposed;
        /// <summary>
        /// Only used by the SelectedStyle setter to ignore repeated assignments; the getter reads
        /// the Checked flags instead, and RefreshStyles leaves this field as it was.
        /// </summary>
        private ISelectionInputWrapper _selectedStyle;
        /// <summary>
        /// Backing field for SelectedRicReceiver, cleared by RefreshRICReceivers after a rebuild so
        /// the first checked receiver is taken again.
        /// </summary>
        private ISelectionInputWrapper _selectedRICReceiver;
        private bool _hasDevice = false;
        private DelegateCommand _ClearSelectionCommand;
        #endregion Private Fields

        #region Events

        /// <summary>
        /// Raised after the selection is written to the wrappers or matrix; the style, receiver,
        /// matrix and user-control events pass null as EventArgs.
        /// </summary>
        public event EventHandler SelectedStyleChanged;

        public event EventHandler SelectedRicReceiverChanged;

        public event EventHandler SelectedMatrixChanged;

        public event EventHandler SelectedUserControlChanged;

        public event EventHandler SelectedFirmwareChanged;

        /// <summary>
        /// Raised after user controls are rebuilt in response to a change of checked circuit
        /// options.
        /// </summary>
        public event EventHandler CircuitOptionChanged;

        #endregion Events

        #region Constructors

        public void CheckForSideCompatibility()
        {
            _parentVM.CheckForSideCompatibility();
        }

        public ProductSelectionSideViewModel(DetailViewModel parentVm, ProductSelectionSide productSelectionSide, FittingSide side)
        {
            _parentVM = parentVm;

            // Rejects Binaural because RefreshMatrices and RefreshFittingRangesInAudiogram each
            // serve only one ear.
            if (side == FittingSide.Binaural)
                throw new Exception("ProductSelectionSideViewModel is for single instruments only, but Binaural was passed as the side.");

            Side = side;

            _productSelectionSide = productSelectionSide;
            // Seven subscriptions on the product side; Dispose removes each one, and a missed
            // removal would keep this view model reachable from the side.
            _productSelectionSide.CircuitOptionsListChanged += _ProductSelectionSide_CircuitOptionsListChanged;
            _productSelectionSide.CircuitOptionsCheckedChanged += _ProductSelectionSide_CircuitOptionsCheckedChanged;
            _productSelectionSide.MatricesListChanged += _ProductSelectionSide_MatricesListChanged;
            _productSelectionSide.StylesListChanged+= _ProductSelectionSide_StylesListChanged;
            _productSelectionSide.UserControlsListChanged += _ProductSelectionSide_UserControlsListChanged;
            _productSelectionSide.SelectedInstrumentChanged += _ProductSelectionSide_SelectedInstrumentChanged;
            _productSelectionSide.ReceiverTypeListChanged += _ProductSelectionSide_ReceiverTypeListChanged;

            // Only the matrix collection for an included side is created; a missing one stays null
            // and its public property returns null.
            if (Side.IsSideIncluded(FittingSide.Left))
            {
                _leftMatrices = new SelectionCollection<KeyValuePair<string, SelectionMatrix2>>();
                _leftMatrices.SelectedItemChanged += _LeftMatrices_SelectedItemChanged;
            }

            if (Side.IsSideIncluded(FittingSide.Right))
            {
                _rightMatrices = new SelectionCollection<KeyValuePair<string, SelectionMatrix2>>();
                _rightMatrices.SelectedItemChanged += _RightMatrices_SelectedItemChanged;
            }
            
            // The field is written directly because the HasDevice setter calls
            // FireCanExecuteChanged on ClearSelectionCommand, which is created only on the next
            // line.
            _hasDevice = _productSelectionSide.HasSelectedInstrument;
            ClearSelectionCommand = new DelegateCommand(ExecuteClearSelection, CanExecuteLeftClearSelection);
            // The audiogram view model must exist before Refresh, whose last step writes fitting
            // ranges into it.
            AudiogramViewModel = new SimulateProductsAudiogramViewModel();
            Cancelled = false;
            // Fills every list from the product side's current state; later updates arrive through
            // the subscribed events.
            Refresh();
        }
        #endregion Constructors

        #region Destructor

        /// <summary>
        /// Dispose(false) does no work in this class, since all cleanup is gated on disposing being
        /// true.
        /// </summary>
        ~ProductSelectionSideViewModel()
        {
            Dispose(false);
        }

        #endregion Destructor

        #region Public Properties
        /// <summary>
        /// Read only by RefreshRICReceivers: while true, the receiver list is not rebuilt and the
        /// current receiver is kept unless a different checked wrapper replaces it.
        /// </summary>
        public bool SidesAreChanging { get; set; }

        public IEnumerable<ISelectionInputWrapper> CircuitOptions
        {
            get
            {
                return _circuitOptions;
            }
        }

        /// <summary>
        /// Returns 0 when no instrument configuration is selected, otherwise the circuit
        /// configuration name cast to its integer value.
        /// </summary>
        public int CircuitConfigurationNameAsInt
        {
            get
            {
                if (_productSelectionSide.SelectedInstrumentConfig == null)
                    return 0;

                return (int)_productSelectionSide.SelectedInstrumentConfig.MarketedHearingAidConfiguration.CircuitConfiguration.Name;
            }
        }

        public ObservableCollection<ISelectionInputWrapper> Styles
        {
            get
            {
                return _styleOptions;
            }
        }

        public ISelectionInputWrapper SelectedStyle
        {
            get
            {
                // The selection lives in the Checked flags, so after a rebuild this reflects the
                // new wrappers, not _selectedStyle.
                return Styles.FirstOrDefault(s => s.Checked);
            }

            set
            {
                // Null is ignored, so a style can't be deselected here; assigning the current
                // wrapper again raises nothing.
                if (_selectedStyle != value && value != null)
                {
                    // Unchecks every checked wrapper, value included, then checks value, so only
                    // value stays checked.
                    foreach (ISelectionInputWrapper style in Styles.Where(s => s.Checked))
                        style.Checked = false;

                    if (value != null)
                        value.Checked = true;

                    _selectedStyle = value;
                    OnPropertyChanged("SelectedStyle");
                    OnPropertyChanged("SelectedStyleIsCustom");
                    SelectedStyleChanged?.Invoke(this, null);
                    // Receiver bindings are asked to re-read after SelectedStyleChanged listeners
                    // have run.
                    OnPropertyChanged("RicReceiverOptions");
                    OnPropertyChanged("SelectedRicReceiver");
                }
            }
        }

        public bool SelectedStyleIsCustom
        {
            get
            {
                // True only when a style is checked and its key appears in the data provider's
                // CustomStyleKeys.
                return (SelectedStyle != null && ProductSelectionDataManager.Common.DataProvider.CustomStyleKeys.Contains(SelectedStyle.Key) == true);
            }
        }

        public ObservableCollection<ISelectionInputWrapper> UserControls
        {
            get
            {
                return _userOptions;
            }
        }

        public ISelectionInputWrapper SelectedUserControl
        {
            get
            {
                // As with styles, the first checked wrapper is the selection.
                return UserControls.FirstOrDefault(vc => vc.Checked);
            }

            set
            {
                // Null is ignored. There is no equality check, so re-assigning the current control
                // still raises the notification and SelectedUserControlChanged;
                // RefreshUserControls uses this to re-announce the selection after a rebuild.
                if (value != null)
                {
                    foreach (ISelectionInputWrapper control in UserControls.Where(v => v.Checked && v != value))
                        control.Checked = false;

                    value.Checked = true;

                    OnPropertyChanged("SelectedUserControl");
                    SelectedUserControlChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Returns null for a side this instance doesn't serve, so bindings must tolerate null.
        /// </summary>
        public SelectionCollection<KeyValuePair<string, SelectionMatrix2>> LeftMatrices
        {
            get
            {
                if (!Side.IsSideIncluded(FittingSide.Left))
                    return null;

                return _leftMatrices;
            }
        }

        public SelectionCollection<KeyValuePair<string, SelectionMatrix2>> RightMatrices
        {
            get
            {
                if (!Side.IsSideIncluded(FittingSide.Right))
                    return null;

                return _rightMatrices;
            }
        }

        /// <summary>
        /// Null both for an excluded side and until the first left matrix selection change creates
        /// the collection.
        /// </summary>
        public SelectionCollection<KeyValuePair<string, FirmwareConfigurationVersion>> LeftFirmwareConfigs
        {
            get
            {
                if (!Side.IsSideIncluded(FittingSide.Left))
                    return null;

                return _leftFirmwareConfigs;
            }
        }

        public SelectionCollection<KeyValuePair<string, FirmwareConfigurationVersion>> RightFirmwareConfigs
        {
            get
            {
                if (!Side.IsSideIncluded(FittingSide.Right))
                    return null;

                return _rightFirmwareConfigs;
            }
        }

        public ObservableCollection<ISelectionInputWrapper> RicReceiverOptions
        {
            get
            {
                return _ricReceiverOptions;
            }
        }

        public ISelectionInputWrapper SelectedRicReceiver
        {
            get
            {
                return _selectedRICReceiver;
            }

            set
            {
                // The wrapper is looked up by Key in the current RicReceiverOptions, so a wrapper
                // from an earlier list with the same key maps to the current instance; a key
                // missing from the list makes First throw InvalidOperationException.
                if (_selectedRICReceiver != value && value != null)
                {
                    ISelectionInputWrapper receiverValue = RicReceiverOptions.First(r => r.Key == value.Key);

                    // Other checked receivers are cleared so only the matched wrapper stays
                    // checked.
                    foreach (ISelectionInputWrapper receiver in RicReceiverOptions.Where(r => r.Checked && r != receiverValue))
                        receiver.Checked = false;

                    if (receiverValue != null)
                        receiverValue.Checked = true;

                    _selectedRICReceiver = receiverValue;
                    OnPropertyChanged("SelectedRicReceiver");
                    SelectedRicReceiverChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The instrument name, image and fitting range pass straight through to the product side;
        /// their notifications are raised by the SelectedInstrumentChanged handler.
        /// </summary>
        public string InstrumentName
        {
            get
            {
                return _productSelectionSide.SelectedInstrumentProductName;
            }
        }

        public ImageSource InstrumentImage
        {
            get
            {
                return _productSelectionSide.SelectedInstrumentImage;
            }
        }

        public FittingRange FittingRange
        {
            get
            {
                return _productSelectionSide.SelectedInstrumentFittingRange;
            }
        }

        /// <summary>
        /// Assigned only in the constructor; Dispose disposes it.
        /// </summary>
        public SimulateProductsAudiogramViewModel AudiogramViewModel
        {
            get
            {
                return _audiogramViewModel;
            }
            private set
            {
                SetProperty(ref _audiogramViewModel, value, "AudiogramViewModel");
            }
        }

        /// <summary>
        /// Rebuilt in place by RefreshSelectedProductFeatures; empty when no instrument is
        /// selected.
        /// </summary>
        public ObservableCollection<string> SelectedProductFeatures
        {
            get
            {
                return _productFeatures;
            }
        }

        public Zenrovio.Shared.Framework.MVVM.DelegateCommand ClearSelectionCommand
        {
            get => _ClearSelectionCommand;
            set
            {
                _ClearSelectionCommand = value;
                OnPropertyChanged(nameof(ClearSelectionCommand));
            }
        }
        public FittingSide Side { get; private set; }
        /// <summary>
        /// The setter always raises its notification and re-queries the clear command's CanExecute,
        /// with no equality check.
        /// </summary>
        public bool HasDevice
        {
            get => _hasDevice;
            private set
            {
                _hasDevice = value;
                OnPropertyChanged("HasDevice");
                ClearSelectionCommand.FireCanExecuteChanged();
            }

        }

        /// <summary>
        /// Clears the selection on the product side; no local state is reset here.
        /// </summary>
        private void ExecuteClearSelection(object parameter)
        {
            _productSelectionSide.ClearSelection();
        }

        /// <summary>
        /// Enables the clear command only while an instrument is selected.
        /// </summary>
        private bool CanExecuteLeftClearSelection(object parameter)
        {
            return HasDevice;
        }

        public bool Cancelled { get; set; }

        #endregion Public Properties

        #region Event Handlers

        private void _ProductSelectionSide_SelectedInstrumentChanged(object sender, ProductSelectionSide.InstrumentChangedEventArgs e)
        {
            // A matrix-caused product change is reported to the parent before any local
            // notification or refresh below.
            if (e.DueToMatrixChange)
                _parentVM.OnProductChangeDueToMatrixChangeOccurred();

            OnPropertyChanged("InstrumentName");
            OnPropertyChanged("InstrumentImage");
            OnPropertyChanged("FittingRange");
            OnPropertyChanged("SelectedStyleIsCustom");
            OnPropertyChanged("CircuitConfigurationNameAsInt");

            RefreshFittingRangesInAudiogram();
            RefreshSelectedProductFeatures();

            // Set last, so the clear command's availability follows the new instrument.
            HasDevice = _productSelectionSide.HasSelectedInstrument;
        }

        private void _ProductSelectionSide_UserControlsListChanged(object sender, EventArgs e)
        {
            RefreshUserControls();
        }

        private void _ProductSelectionSide_StylesListChanged(object? sender, EventArgs e)
        {
            RefreshStyles();
        }

        private void _ProductSelectionSide_MatricesListChanged(object sender, EventArgs e)
        {
            // PreventSideLinking stays raised for the whole rebuild, including selection handlers
            // fired while matrices are re-added, and is lowered in finally even if the rebuild
            // throws.
            try
            {
                _parentVM.PreventSideLinking = true;
                RefreshMatrices();
            }
            finally
            {
                _parentVM.PreventSideLinking = false;
            }
        }

        private void _ProductSelectionSide_ReceiverTypeListChanged(object? sender, EventArgs e)
        {
            RefreshRICReceivers();
        }

        private void _ProductSelectionSide_CircuitOptionsListChanged(object sender, EventArgs e)
        {
            RefreshCircuits();
        }

        private void _ProductSelectionSide_CircuitOptionsCheckedChanged(object sender, EventArgs e)
        {
            // User controls are rebuilt before CircuitOptionChanged reaches listeners, so those
            // listeners see the new list.
            RefreshUserControls();
            CircuitOptionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// Full rebuild in a fixed order; the matrix step can also rebuild the firmware lists
        /// through the selection handlers, and the last two steps read the selected instrument.
        /// </summary>
        public void Refresh()
        {
            RefreshStyles();
            RefreshCircuits();
            RefreshRICReceivers();
            RefreshUserControls();
            RefreshMatrices();
            RefreshSelectedProductFeatures();
            RefreshFittingRangesInAudiogram();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Rebuilds the style wrappers and re-announces SelectedStyle, whose getter reads the new
        /// wrappers' Checked flags.
        /// </summary>
        private void RefreshStyles()
        {
            BuildMonauralOptionList(_productSelectionSide.Styles, _styleOptions);
            OnPropertyChanged("SelectedStyle");
        }

        private void RefreshCircuits()
        {
            // Circuit options use ProductSelectionOption wrappers, which receive this view model;
            // the other lists use plain wrappers.
            BuildOptionList(_productSelectionSide.CircuitOptions, _circuitOptions);
        }

        private void RefreshRICReceivers()
        {
            // While sides are changing, the list and the current receiver are left alone; only a
            // different checked wrapper can replace it below.
            if (!SidesAreChanging)
            {
                BuildMonauralOptionList(_productSelectionSide.RICReceiverType, _ricReceiverOptions);
                _selectedRICReceiver = null;
            }

            // The setter ignores null. After a rebuild the old receiver is cleared first, so an
            // empty or unchecked list leaves no receiver selected.
            SelectedRicReceiver = RicReceiverOptions.FirstOrDefault(r => r.Checked);
            // The setter raises SelectedRicReceiver only when it assigns; this covers the case
            // where nothing was checked, so bindings still learn the selection is null.
            if (_selectedRICReceiver == null)
                OnPropertyChanged("SelectedRicReceiver");
        }

        private void RefreshUserControls()
        {
            // The product side's state-changed event is muted while wrappers are created and
            // switched back on in finally, even if the rebuild throws.
            _productSelectionSide.RaiseStateChangedEvent = false;
            try
            {
                BuildMonauralOptionList(_productSelectionSide.UserControls, _userOptions);
            }
            finally
            {
                _productSelectionSide.RaiseStateChangedEvent = true;
            }

            // Re-applying the first checked control unchecks any others and raises
            // SelectedUserControlChanged even when the selection is unchanged.
            if (UserControls.Any(v => v.Checked))
                SelectedUserControl = UserControls.First(vc => vc.Checked);
        }

        private void RefreshSelectedProductFeatures()
        {
            IList<string> productFeatures = new List<string>();
            // Without an instrument the list stays empty, so the features collection is simply
            // cleared.
            if (_productSelectionSide.HasSelectedInstrument)
            {
                // Features are computed from the marketed configuration with a fixed Aperture fit
                // depth.
                productFeatures = GraphInstrumentInfoViewModel.AddFeaturesForProductSimulationScreen(
                                                                    _productSelectionSide.SelectedInstrumentConfig.MarketedHearingAidConfiguration,
                                                                    FitDepth.Aperture);
            }

            // Notifications are suppressed during Clear and Add and switched back on once the list
            // is complete.
            _productFeatures.SupressNotification = true;
            _productFeatures.Clear();
            foreach (string productFeature in productFeatures)
            {
                _productFeatures.Add(productFeature);
            }
            _productFeatures.SupressNotification = false;
        }

        /// <summary>
        /// Writes to the right-ear properties when Side includes Right, otherwise to the left-ear
        /// ones; the same helper gives the primary range with true and the secondary range with
        /// false.
        /// </summary>
        private void RefreshFittingRangesInAudiogram()
        {
            if (Side.IsSideIncluded(FittingSide.Right))
            {
                AudiogramViewModel.RightPrimaryFittingRange = SimulateProductsAudiogramViewModel.GetPrimaryFittingRange(FittingRange, true);
                AudiogramViewModel.RightSecondaryFittingRange = SimulateProductsAudiogramViewModel.GetPrimaryFittingRange(FittingRange, false);
            }
            else
            {
                AudiogramViewModel.LeftPrimaryFittingRange = SimulateProductsAudiogramViewModel.GetPrimaryFittingRange(FittingRange, true);
                AudiogramViewModel.LeftSecondaryFittingRange = SimulateProductsAudiogramViewModel.GetPrimaryFittingRange(FittingRange, false);
            }

            // Pushes the new ranges to the audiogram's UI properties once both are set.
            AudiogramViewModel.UpdateUIProperties();
        }

        /// <summary>
        /// Suppresses notifications, disposes and clears the old wrappers, adds one wrapper per
        /// input in source order, then re-enables notifications. Empty input leaves an empty list.
        /// </summary>
        private void BuildOptionList(IEnumerable<SelectionInput> selectionInputs, ObservableCollectionEx<ISelectionInputWrapper> list)
        {
            list.SupressNotification = true;
            DisposeOptions(list);
            foreach (SelectionInput selectionInput in selectionInputs)
            {
                ISelectionInputWrapper selectionInputWrapper = new ProductSelectionOption(this, selectionInput);
                list.Add(selectionInputWrapper);
            }
            list.SupressNotification = false;
        }

        /// <summary>
        /// Same rebuild as BuildOptionList, but with plain SelectionInputWrapper objects that hold
        /// no reference to this view model.
        /// </summary>
        private void BuildMonauralOptionList(IEnumerable<SelectionInput> selectionInputs, ObservableCollectionEx<ISelectionInputWrapper> list)
        {
            list.SupressNotification = true;
            DisposeOptions(list);
            foreach (SelectionInput selectionInput in selectionInputs)
            {
                ISelectionInputWrapper selectionInputWrapper = new SelectionInputWrapper(selectionInput);
                list.Add(selectionInputWrapper);
            }
            list.SupressNotification = false;
        }

        private void RefreshMatrices()
        {
            bool somethingWasSelected;

            // Old matrices are unhooked before the lists are cleared, so a matrix that is no
            // longer listed can't move this side's selection.
            if (_leftMatrices != null)
            {
                foreach (KeyValuePair<string, SelectionMatrix2> matrix in _leftMatrices)
                    matrix.Value.SelectedChanged -= leftMatrix_SelectedChanged;

                _leftMatrices.Clear();
            }

            if (_rightMatrices != null)
            {
                foreach (KeyValuePair<string, SelectionMatrix2> matrix in _rightMatrices)
                    matrix.Value.SelectedChanged -= rightMatrix_SelectedChanged;

                _rightMatrices.Clear();
            }

            somethingWasSelected = false;

            // Only one branch runs: the left list when Side includes Left, else the right list.
            if (Side.IsSideIncluded(FittingSide.Left))
            {
                foreach (SelectionMatrix2 selectionMatrix in _productSelectionSide.Matrices)
                {
                    _leftMatrices.Add(CreateMatrixKVP(selectionMatrix));

                    // Each matrix already marked Selected becomes the selected item as it is
                    // added, so if several are marked, the last one wins; with A, B (selected) and
                    // C (selected), the selection ends on C.
                    if (selectionMatrix.Selected)
                    {
                        _leftMatrices.SelectedItem = _leftMatrices.Last();
                        somethingWasSelected = true;
                    }

                    // Hooked after the Selected check, so any SelectedChanged raised by selecting
                    // this matrix above doesn't reach leftMatrix_SelectedChanged.
                    selectionMatrix.SelectedChanged += leftMatrix_SelectedChanged;
                }

                // With no marked matrix, the first entry is chosen; for an empty list
                // FirstOrDefault gives a default pair with null key and value.
                if (!somethingWasSelected)
                    _leftMatrices.SelectedItem = LeftMatrices.FirstOrDefault();

                OnPropertyChanged("LeftMatrices");
            }
            else if (Side.IsSideIncluded(FittingSide.Right))
            {
                somethingWasSelected = false;

                foreach (SelectionMatrix2 selectionMatrix in _productSelectionSide.Matrices)
                {
                    _rightMatrices.Add(CreateMatrixKVP(selectionMatrix));

                    if (selectionMatrix.Selected)
                    {
                        _rightMatrices.SelectedItem = _rightMatrices.Last();
                        somethingWasSelected = true;
                    }

                    selectionMatrix.SelectedChanged += rightMatrix_SelectedChanged;
                }

                if (!somethingWasSelected)
                    _rightMatrices.SelectedItem = RightMatrices.FirstOrDefault();

                OnPropertyChanged("RightMatrices");
            }
        }

        /// <summary>
        /// When the ALL group is chosen, the label gets the profile appended, so TextDisplay
        /// "Basic" with profile "P1" gives "Basic   [P1]" and equal names from different profiles
        /// stay distinct; otherwise the label is TextDisplay alone.
        /// </summary>
        private KeyValuePair<string, SelectionMatrix2> CreateMatrixKVP(SelectionMatrix2 matrix)
        {
            if (_productSelectionSide.IsALLGroupChosen())
            {
                return new KeyValuePair<string, SelectionMatrix2>(matrix.TextDisplay + "   [" + matrix.ProductProfileThisMatrixRepresents + "]",
                                                                    matrix);
            }
            else
            {
                return new KeyValuePair<string, SelectionMatrix2>(matrix.TextDisplay, matrix);
            }
        }

        /// <summary>
        /// Re-entrancy flag: true while the handler writes Selected back to the matrix, so
        /// rightMatrix_SelectedChanged ignores that echo.
        /// </summary>
        bool _RightMatrixChanging;
        private void _RightMatrices_SelectedItemChanged(object sender, SelectionChangeEventArgs<KeyValuePair<string, SelectionMatrix2>> e)
        {
            if (!_RightMatrixChanging)
            {
                _RightMatrixChanging = true;
                // Marks the chosen matrix object from the product side as selected;
                // SelectedMatrixChanged is withheld while the parent's initial navigation is in
                // progress.
                e.Selection.Value.Selected = true;
                if (!_parentVM.InitialNavigateInProgress)
                {
                    SelectedMatrixChanged?.Invoke(this, null);
                }
                _RightMatrixChanging = false;
            }
            // Runs even when the flag is set, so every selection change rebuilds the right
            // firmware list from the product side.
            RefreshRightFirmwareConfigsList();
        }

        bool _LeftMatrixChanging;
        /// <summary>
        /// Left-ear mirror of _RightMatrices_SelectedItemChanged, guarded by _LeftMatrixChanging.
        /// </summary>
        private void _LeftMatrices_SelectedItemChanged(object sender, SelectionChangeEventArgs<KeyValuePair<string, SelectionMatrix2>> e)
        {
            if (!_LeftMatrixChanging)
            {
                _LeftMatrixChanging = true;
                e.Selection.Value.Selected = true;
                if (!_parentVM.InitialNavigateInProgress)
                {
                    SelectedMatrixChanged?.Invoke(this, null);
                }
                _LeftMatrixChanging = false;
            }
            RefreshLeftFirmwareConfigsList();
        }
    
        /// <summary>
        /// Follows a matrix selected from outside this list: the entry with the same TextDisplay
        /// and profile becomes SelectedItem, and the first match wins. Ignored when the matrix was
        /// deselected or when the change came from _LeftMatrices_SelectedItemChanged.
        /// </summary>
        private void leftMatrix_SelectedChanged(object sender, EventArgs e)
        {
            try
            {
                _parentVM.PreventSideLinking = true;
                SelectionMatrix2 matrix = sender as SelectionMatrix2;

                if (matrix.Selected && !_LeftMatrixChanging)
                {
                    foreach (KeyValuePair<string, SelectionMatrix2> kvp in _leftMatrices)
                    {
                        if (kvp.Value.TextDisplay == matrix.TextDisplay && kvp.Value.ProductProfileThisMatrixRepresents == matrix.ProductProfileThisMatrixRepresents)
                        {
                            _leftMatrices.SelectedItem = kvp;
                            break;
                        }
                    }
                }
            }
            finally
            {
                _parentVM.PreventSideLinking = false;
            }
        }

        /// <summary>
        /// Right-ear mirror of leftMatrix_SelectedChanged, with the same lock on
        /// PreventSideLinking.
        /// </summary>
        private void rightMatrix_SelectedChanged(object sender, EventArgs e)
        {
            try
            {
                _parentVM.PreventSideLinking = true;
                SelectionMatrix2 matrix = sender as SelectionMatrix2;

                if (matrix.Selected && !_RightMatrixChanging)
                {
                    foreach (KeyValuePair<string, SelectionMatrix2> kvp in _rightMatrices)
                    {
                        if (kvp.Value.TextDisplay == matrix.TextDisplay && kvp.Value.ProductProfileThisMatrixRepresents == matrix.ProductProfileThisMatrixRepresents)
                        {
                            _rightMatrices.SelectedItem = kvp;
                            break;
                        }
                    }
                }
            }
            finally
            {
                _parentVM.PreventSideLinking = false;
            }
        }

        private void RefreshLeftFirmwareConfigsList()
        {
            // Creates the collection and subscribes once on first use; later calls clear and
            // refill the same instance.
            if (_leftFirmwareConfigs == null)
            {
                _leftFirmwareConfigs = new SelectionCollection<KeyValuePair<string, FirmwareConfigurationVersion>>();
                _leftFirmwareConfigs.SelectedItemChanged += _leftFirmwareConfigs_SelectedItemChanged;
            }
            else
            {
                _leftFirmwareConfigs.Clear();
            }

            IReadOnlyList<FirmwareConfigurationVersion> firmwareConfigList = _productSelectionSide.GetMappedFirmwareConfigurations();

            foreach (FirmwareConfigurationVersion fwConfig in firmwareConfigList)
            {
                // Entries are keyed by the configuration's ToString text, which is also how the
                // default is matched below.
                KeyValuePair<string, FirmwareConfigurationVersion> fwKvp = new KeyValuePair<string, FirmwareConfigurationVersion>(fwConfig.ToString(), fwConfig);
                _leftFirmwareConfigs.Add(fwKvp);
            }

            // The default is found by comparing ToString keys; if none matches, FirstOrDefault
            // yields a default pair with null key and value.
            FirmwareConfigurationVersion defaultFwConfig = _productSelectionSide.GetDefaultFirmwareConfiguration();

            //Selecting Default one
            _leftFirmwareConfigs.SelectedItem = _leftFirmwareConfigs.FirstOrDefault((KeyValuePair<string, FirmwareConfigurationVersion> kvp) => { return kvp.Key == defaultFwConfig.ToString(); });

            OnPropertyChanged("LeftFirmwareConfigs");
        }

        /// <summary>
        /// Writes the chosen configuration to the product side, then raises
        /// SelectedFirmwareChanged; the right-ear handler writes to the same product side property.
        /// </summary>
        private void _leftFirmwareConfigs_SelectedItemChanged(object sender, SelectionChangeEventArgs<KeyValuePair<string, FirmwareConfigurationVersion>> e)
        {
            _productSelectionSide.SelectedFirmwareConfigurationVersion = e.Selection.Value;
            SelectedFirmwareChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Right-ear mirror of RefreshLeftFirmwareConfigsList, rebuilt on each right matrix
        /// selection change.
        /// </summary>
        private void RefreshRightFirmwareConfigsList()
        {
            if (_rightFirmwareConfigs == null)
            {
                _rightFirmwareConfigs = new SelectionCollection<KeyValuePair<string, FirmwareConfigurationVersion>>();
                _rightFirmwareConfigs.SelectedItemChanged += _rightFirmwareConfigs_SelectedItemChanged;
            }
            else
            {
                _rightFirmwareConfigs.Clear();
            }

            IReadOnlyList<FirmwareConfigurationVersion> firmwareConfigList = _productSelectionSide.GetMappedFirmwareConfigurations();

            foreach (FirmwareConfigurationVersion fwConfig in firmwareConfigList)
            {
                KeyValuePair<string, FirmwareConfigurationVersion> fwKvp = new KeyValuePair<string, FirmwareConfigurationVersion>(fwConfig.ToString(), fwConfig);
                _rightFirmwareConfigs.Add(fwKvp);
            }

            FirmwareConfigurationVersion defaultFwConfig = _productSelectionSide.GetDefaultFirmwareConfiguration();

            //Selecting Default one
            _rightFirmwareConfigs.SelectedItem = _rightFirmwareConfigs.FirstOrDefault((KeyValuePair<string, FirmwareConfigurationVersion> kvp) => { return kvp.Key == defaultFwConfig.ToString(); });

            OnPropertyChanged("RightFirmwareConfigs");
        }

        private void _rightFirmwareConfigs_SelectedItemChanged(object sender, SelectionChangeEventArgs<KeyValuePair<string, FirmwareConfigurationVersion>> e)
        {
            _productSelectionSide.SelectedFirmwareConfigurationVersion = e.Selection.Value;
            SelectedFirmwareChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Private Methods

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because Dispose(true) has already removed the
            // subscriptions.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Cleanup runs once; _isDisposed is set only here, so a second Dispose call does
            // nothing.
            if (disposing && !_isDisposed)
            {
                AudiogramViewModel.Dispose();

                _productSelectionSide.CircuitOptionsListChanged -= _ProductSelectionSide_CircuitOptionsListChanged;
                _productSelectionSide.CircuitOptionsCheckedChanged -= _ProductSelectionSide_CircuitOptionsCheckedChanged;

                _productSelectionSide.MatricesListChanged -= _ProductSelectionSide_MatricesListChanged;
                _productSelectionSide.StylesListChanged -= _ProductSelectionSide_StylesListChanged;

                _productSelectionSide.UserControlsListChanged -= _ProductSelectionSide_UserControlsListChanged;
                _productSelectionSide.SelectedInstrumentChanged -= _ProductSelectionSide_SelectedInstrumentChanged;
                _productSelectionSide.ReceiverTypeListChanged -= _ProductSelectionSide_ReceiverTypeListChanged;


                if (_leftMatrices != null)
                {
                    foreach (KeyValuePair<string, SelectionMatrix2> matrix in _leftMatrices)
                        matrix.Value.SelectedChanged -= leftMatrix_SelectedChanged;

                    _leftMatrices.SelectedItemChanged -= _LeftMatrices_SelectedItemChanged;
                }

                if (_rightMatrices != null)
                {
                    foreach (KeyValuePair<string, SelectionMatrix2> matrix in _rightMatrices)
                        matrix.Value.SelectedChanged -= rightMatrix_SelectedChanged;

                    _rightMatrices.SelectedItemChanged -= _RightMatrices_SelectedItemChanged;
                }

                // Also walks the product side's current matrix list and removes both handlers,
                // covering matrices that are not in the local collections.
                foreach (SelectionMatrix2 matrix in _productSelectionSide.Matrices)
                {
                    matrix.SelectedChanged -= leftMatrix_SelectedChanged;
                    matrix.SelectedChanged -= rightMatrix_SelectedChanged;
                }

                if (_leftFirmwareConfigs != null)
                    _leftFirmwareConfigs.SelectedItemChanged -= _leftFirmwareConfigs_SelectedItemChanged;

                if (_rightFirmwareConfigs != null)
                    _rightFirmwareConfigs.SelectedItemChanged -= _rightFirmwareConfigs_SelectedItemChanged;

                //Dispose Wrapper Options

                DisposeOptions(_circuitOptions);
                // The wrappers in each option list are disposed and the list emptied, the circuit
                // options included.
                DisposeOptions(_styleOptions);
                DisposeOptions(_userOptions);
                DisposeOptions(_ricReceiverOptions);

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Disposes each wrapper before clearing and accepts a null list; every rebuild also uses
        /// it to discard the old wrappers.
        /// </summary>
        private static void DisposeOptions(ObservableCollection<ISelectionInputWrapper> options)
        {
            if (options != null)
            {
                foreach (ISelectionInputWrapper option in options)
                {
                    option.Dispose();
                }

                options.Clear();
            }
        }

        #endregion IDisposable Members
    }
}
