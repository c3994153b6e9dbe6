/*
 * Backs a two-sided (left and right) product selection screen from which a hearing aid simulation
 * is started. It wraps the ProductSelectionManager's left and right selections and owns one
 * ProductSelectionSideViewModel per side. While SidesAreLinked is true, it copies each side's
 * style, receiver, matrix, user control, firmware and product onto the other through change events
 * from the side view models and the manager. Guard flags and temporary unsubscribing keep those
 * copies from echoing back. When the chosen pair is not binaurally compatible, the other side is
 * cleared, and CROS state is dropped once the pair no longer supports it. Dispose must be called
 * to detach every handler the constructor attaches.
 */
using PRINOZO;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using ProFit.ProductSelection.Data;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    /// <summary>
    /// Acts as the coordinator between the two side view models. Most handlers end by raising
    /// PropertyChanged for the derived properties a change can affect, because those getters
    /// compute their values on demand and have no backing fields.
    /// </summary>
    public class DetailViewModel : PropertyChangedViewModel, IDisposable
    {
        /// <summary>
        /// Holds the side the user chose. The CrosTransmitterSide getter reports None instead
        /// whenever SelectedInstrumentsSupportCros is false, so this field can hold Left or Right
        /// while the public value reads None.
        /// </summary>
        private Side _crosTransmitterSide;
        /// <summary>
        /// Set by the product-changed handlers while they copy one side onto the other. While it is
        /// set, UpdateSidesAreLinked returns at once, so a half-copied state cannot unlink the
        /// sides.
        /// </summary>
        private bool _sidesAreChanging;
        /// <summary>
        /// True only while an Add*DeviceCommand is copying one side's setup to the other.
        /// SetSelectedProductLeft and SetSelectedProductRight read it so they do not clear the
        /// opposite side as incompatible in the middle of that copy.
        /// </summary>
        private bool _addDeviceInProgress;

        /// <summary>
        /// Only reported through IsReceiverTypeComboPreviewed, which also requires SidesAreLinked.
        /// </summary>
        private bool _isReceiverTypeComboPreviewed;

        /// <summary>
        /// Only reported through IsMatrixComboPreviewed, which also requires SidesAreLinked.
        /// </summary>
        private bool _isMatrixComboPreviewed;

        private bool _showProductFamilyToolTip;

        /// <summary>
        /// When true, SidesAreLinked reads false whatever _sidesAreLinked holds. This stops every
        /// linked-copy handler that tests SidesAreLinked.
        /// </summary>
        internal bool PreventSideLinking;

        /// <summary>
        /// Read by CheckForSideCompatibility. When it is true and the fitting is binaural, an
        /// incompatible pair is resolved by moving both matrices to their last entry instead of
        /// clearing a side. CheckForSideCompatibility clears it through ResetProductOptionFlags.
        /// </summary>
        private bool _productChangeDueToMatrixChangeOccurred;
        /// <summary>
        /// Reentrancy guard shared by SetSelectedProductLeft and SetSelectedProductRight. A call to
        /// either method made while the other (or the same one) is still running returns without
        /// doing anything.
        /// </summary>
        private bool _userInteractionBeingProcessed;
        private IReadOnlyList<FeatureText> _sharedFeatures;
        private bool _showAutomationElements;
        private bool _showFirmwareVersion;
        /// <summary>
        /// Starts as true. The constructor recomputes it through UpdateSidesAreLinked once both
        /// side view models exist.
        /// </summary>
        private bool _sidesAreLinked = true;

        /// <summary>
        /// Holds per-side feature lists in left/right order. Both lists stay empty unless
        /// UpdateFeatureLists finds that the two sides have different products with non-empty
        /// features.
        /// </summary>
        public PairViewModel<IReadOnlyList<FeatureText>> SideSpecificFeatures { get; } =
            new PairViewModel<IReadOnlyList<FeatureText>>(new List<FeatureText>(), new List<FeatureText>());

        /// <summary>
        /// The order of steps here matters. The manager's selected groups and items are seeded
        /// first, then both side view models are built, because CrosTransmitterSide,
        /// CheckForSideCompatibility and UpdateSidesPresentInFitting all dereference them. The
        /// event handlers are attached only after the initial CROS and compatibility work, so the
        /// changes made during setup do not run the linking handlers.
        /// </summary>
        public DetailViewModel(ProFit.Application.MVC.SelectionModel model)
        {
           
                ProductSelectionManager = model.SelectionManager;
                Model = model;
                // Starting in binaural mode is what lets UpdateSidesAreLinked consider the sides
                // linked later in the constructor.
                Model.CurrentSide = FittingSide.Binaural;
                LeftProductSelectionSide = ProductSelectionManager.Selections.Left;
                RightProductSelectionSide = ProductSelectionManager.Selections.Right;

                // Looks up the group and item that match each side's chosen product ID and makes
                // them the manager's current selection. When no item matches, the manager's
                // existing selection is left as it is.
                var rightProductInfo = GetProductInfo(ProductGroups, RightProductSelectionSide);
                if(rightProductInfo != null)
                {
                    ProductSelectionManager.SelectedProductGroupRight = rightProductInfo.Item1;
                    ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight = rightProductInfo.Item2;
                }
                var leftProductInfo = GetProductInfo(ProductGroups, LeftProductSelectionSide);
                if(leftProductInfo != null)
                {
                    ProductSelectionManager.SelectedProductGroupLeft = leftProductInfo.Item1;
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft = leftProductInfo.Item2;
                }
                StartOverCommand = new DelegateCommand(ExecuteStartOver);
                SimulateCommand = new DelegateCommand(ExecuteSimulate);
                RemoveRightDeviceCommand = new DelegateCommand(ExecuteRemoveRightDeviceCommand);
                RemoveLeftDeviceCommand = new DelegateCommand(ExecuteRemoveLeftDeviceCommand);
                AddRightDeviceCommand = new DelegateCommand(ExecuteAddRightDeviceCommand);
                AddLeftDeviceCommand = new DelegateCommand(ExecuteAddLeftDeviceCommand);

                LeftViewModel = new ProductSelectionSideViewModel(this, LeftProductSelectionSide, FittingSide.Left);
                RightViewModel = new ProductSelectionSideViewModel(this, RightProductSelectionSide, FittingSide.Right);
                UpdateSidesPresentInFitting();
                // PreviousCrosTransmitterSide is static, so a CROS choice made in an earlier
                // instance is restored here. It is then cleared, so the restore happens only once.
                if (PreviousCrosTransmitterSide != null)
                {
                    CrosTransmitterSide = (Side)PreviousCrosTransmitterSide;
                    PreviousCrosTransmitterSide = null;
                }
                else
                {
                    // Reads the IsCrosDevice flags from the left group's two items, which are the
                    // same items the CrosTransmitterSide setter writes. With neither flag set,
                    // only the model is told None, and the setter's matrix and receiver side
                    // effects do not run.
                    if (ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft.IsCrosDevice ||
                        ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemRight.IsCrosDevice)
                    {
                        CrosTransmitterSide = Side.Left;
                    }
                    else
                    {
                        Model.CrosTransmitterSide = Side.None;
                    }
                }

                // Raising the flag makes an incompatible starting pair in binaural mode fall back
                // to the last matrix on each side rather than losing one side. The finally block
                // lowers the flag even if the check throws.
                try
                {
                    _productChangeDueToMatrixChangeOccurred = true;
                    CheckForSideCompatibility();
                }
                finally
                {
                    _productChangeDueToMatrixChangeOccurred = false;
                }

                // Every subscription below is removed in Dispose using equal delegates, so the two
                // lists must be kept in step when a handler is added or removed.
                Model.SideChanged += new EventHandler(Model_SideChanged);
                ProductSelectionManager.SelectedProductRightChanged += new EventHandler(ProductSelectionManager_SelectedProductRightChanged);
                ProductSelectionManager.SelectedProductLeftChanged += new EventHandler(ProductSelectionManager_SelectedProductLeftChanged);
                LeftViewModel.SelectedStyleChanged += new EventHandler(_SelectedStyleLeftChanged);
                RightViewModel.SelectedStyleChanged += new EventHandler(_SelectedStyleRightChanged);
                LeftViewModel.SelectedRicReceiverChanged += new EventHandler(_SelectedRicReceiverLeftChanged);
                RightViewModel.SelectedRicReceiverChanged += new EventHandler(_SelectedRicReceiverRightChanged);
                LeftViewModel.SelectedMatrixChanged += new EventHandler(_SelectedMatrixLeftChanged);
                RightViewModel.SelectedMatrixChanged += new EventHandler(_SelectedMatrixRightChanged);
                LeftViewModel.SelectedUserControlChanged += new EventHandler(_SelectedUserControlLeftChanged);
                RightViewModel.SelectedUserControlChanged += new EventHandler(_SelectedUserControlRightChanged);
                LeftViewModel.AudiogramViewModel.AudiogramUpdated += new EventHandler(AudiogramViewModel_AudiogramUpdated);
                RightViewModel.AudiogramViewModel.AudiogramUpdated += new EventHandler(AudiogramViewModel_AudiogramUpdated);
                LeftViewModel.SelectedFirmwareChanged += new EventHandler(SelectedFirmwareLeftChanged);
                RightViewModel.SelectedFirmwareChanged += new EventHandler(SelectedFirmwareRightChanged);
                LeftViewModel.CircuitOptionChanged += new EventHandler(CircuitOptionCheckedChanged);
                RightViewModel.CircuitOptionChanged += new EventHandler(CircuitOptionCheckedChanged);

                UpdateSidesAreLinked();
                // Each display flag is on only when its application setting reads exactly true.
                ShowAutomationElements = AppConfigSettings.GetAppSettingBool("EnableWhiteboxAutomationElements") == true;

                ShowProductFamilyToolTip = AppConfigSettings.GetAppSettingBool("ShowProductFamilyToolTipForSimulate") == true;
                ShowFirmwareVersion = AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox") == true;
                // Fills SharedFeatures and SideSpecificFeatures for the products that are already
                // selected, before any user change arrives.
                UpdateFeatureLists();
            
        }

        #region Product Group Changing Methods

        /// <summary>
        /// Scans every group and every item in order and returns the first ProductItem whose
        /// absolute ID equals the side's chosen ID; group items that are not ProductItems are
        /// skipped. For example, an item with ID -12 matches a chosen ID of 12. It returns null
        /// when nothing matches. The ProductGroups parameter hides the property of the same name.
        /// </summary>
        private Tuple<ProductGroup, ProductItem> GetProductInfo(ProductGroups ProductGroups,
            ProductSelectionSide productSelectionSide)
        {
            foreach (ProductGroup group in ProductGroups)
            {
                foreach (IGroupItem item in group.ProductItems)
                {
                    var productItem=item as ProductItem;
                    if (productItem != null &&  Math.Abs(productItem.ID) == productSelectionSide.GetChosenProductItemID())
                    {
                        return new Tuple<ProductGroup, ProductItem>(group, productItem);
                    }
                }
            }

            return null;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// The getter checks SelectedInstrumentsSupportCros on every read, so a product change
        /// alone can turn this to None without the setter running.
        /// </summary>
        public Side CrosTransmitterSide
        {
            get
            {
                if (!SelectedInstrumentsSupportCros)
                    return Side.None;

                return _crosTransmitterSide;
            }
            set
            {
                // The setter has no equality check, so assigning the current value again repeats
                // every side effect below. The field and the model are updated before the receiver
                // and matrix copies run.
                _crosTransmitterSide = value;
                Model.CrosTransmitterSide = value;

                // When left becomes the transmitter, left takes the right side's receiver by Text
                // (null if none matches). Left also takes the right matrix's equivalent, matched
                // on both TextDisplay and ProductProfileThisMatrixRepresents. First requires such
                // a left matrix to exist.
                if (_crosTransmitterSide == Side.Left)
                {
                    if (LeftViewModel.RicReceiverOptions != null && LeftViewModel.RicReceiverOptions.Count > 0)
                    {
                        LeftViewModel.SelectedRicReceiver =
                            LeftViewModel.RicReceiverOptions.FirstOrDefault(
                                r => r.Text == RightViewModel.SelectedRicReceiver?.Text);
                    }
                    if (LeftViewModel.LeftMatrices.Any())
                    {
                        LeftViewModel.LeftMatrices.First(m => m.Value.TextDisplay == RightViewModel.RightMatrices.SelectedItem.Value.TextDisplay
                                                                                && m.Value.ProductProfileThisMatrixRepresents ==
                                                                                RightViewModel.RightMatrices.SelectedItem.Value.ProductProfileThisMatrixRepresents).Value.Selected = true;
                    }

                    // Both IsCrosDevice flags are set on the left group's two items. The
                    // constructor reads them back from the same items.
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft.IsCrosDevice = true;
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemRight.IsCrosDevice = true;
                }

                // Mirrors the Left case: the right side takes the left side's receiver and
                // matching matrix.
                if (_crosTransmitterSide == Side.Right)
                {
                    if (RightViewModel.RicReceiverOptions != null && RightViewModel.RicReceiverOptions.Count > 0)
                    {
                        RightViewModel.SelectedRicReceiver =
                            RightViewModel.RicReceiverOptions.FirstOrDefault(
                                r => r.Text == LeftViewModel.SelectedRicReceiver?.Text);
                    }
                    if (RightViewModel.RightMatrices.Any())
                    {
                        RightViewModel.RightMatrices.First(m => m.Value.TextDisplay == LeftViewModel.LeftMatrices.SelectedItem.Value.TextDisplay
                                                                                && m.Value.ProductProfileThisMatrixRepresents ==
                                                                                LeftViewModel.LeftMatrices.SelectedItem.Value.ProductProfileThisMatrixRepresents).Value.Selected = true;
                    }

                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft.IsCrosDevice = true;
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemRight.IsCrosDevice = true;
                }

                // Turning CROS off clears both IsCrosDevice flags that the Left and Right branches
                // set.
                if (_crosTransmitterSide == Side.None)
                {
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft.IsCrosDevice = false;
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemRight.IsCrosDevice = false;
                }

                // These derived properties all depend on CrosTransmitterSide, so each is announced
                // again after it changes.
                OnPropertyChanged("CrosTransmitterSide");
                OnPropertyChanged("LeftSideIsCrosCIC");
                OnPropertyChanged("RightSideIsCrosCIC");
                OnPropertyChanged("EitherSideIsCrosCIC");
                UpdateSidesAreLinked();
                OnPropertyChanged("SidesAreLinked");

                // Lets each side commit its state now that the CROS role is settled.
                this.StateChangeForCros();
            }
        }

        /// <summary>
        /// The two checkbox properties act as a radio pair on top of CrosTransmitterSide. The early
        /// return when the value is unchanged ends the mutual calls between them. For example, if
        /// left is the transmitter and right is checked, Left is set false first, which sets the
        /// side to None, and then the side is set to Right.
        /// </summary>
        public bool CrosTransmitterRightSideChecked
        {
            get { return CrosTransmitterSide == Side.Right; }
            set
            {
                if (value == CrosTransmitterRightSideChecked)
                    return;

                if (value)
                {
                    CrosTransmitterLeftSideChecked = false;
                    CrosTransmitterSide = Side.Right;
                }
                else
                {
                    CrosTransmitterSide = Side.None;
                }

                // Any CROS checkbox change forces the fitting back to binaural, which
                // AllowSideChange and CurrentSide bindings then pick up.
                Model.CurrentSide = FittingSide.Binaural;
                OnPropertyChanged("CrosTransmitterRightSideChecked");
                OnPropertyChanged("ShowAudiogramWarning");
                OnPropertyChanged("AllowSideChange");
                OnPropertyChanged("CurrentSide");

                this.StateChangeForCros();
            }
        }

        /// <summary>
        /// Mirror image of CrosTransmitterRightSideChecked, with the roles of left and right
        /// swapped.
        /// </summary>
        public bool CrosTransmitterLeftSideChecked
        {
            get { return CrosTransmitterSide == Side.Left; }
            set
            {
                if (value == CrosTransmitterLeftSideChecked)
                    return;
 

                if (value)
                {
                    CrosTransmitterRightSideChecked = false;
                    CrosTransmitterSide = Side.Left;
                }
                else
                {
                    CrosTransmitterSide = Side.None;
                }

                Model.CurrentSide = FittingSide.Binaural;
                OnPropertyChanged("CrosTransmitterLeftSideChecked");
                OnPropertyChanged("ShowAudiogramWarning");
                OnPropertyChanged("AllowSideChange");
                OnPropertyChanged("CurrentSide");
                this.StateChangeForCros();
            }
        }

        /// <summary>
        /// For each side that is present, calls DoneChangingState only when OkayToChangeState
        /// returns true. A null side is skipped.
        /// </summary>
        private void StateChangeForCros()
        {
            if (LeftProductSelectionSide != null)
            {
                if (LeftProductSelectionSide.OkayToChangeState())
                {
                    LeftProductSelectionSide.DoneChangingState();
                }
            }

            if (RightProductSelectionSide != null)
            {
                if (RightProductSelectionSide.OkayToChangeState())
                {
                    RightProductSelectionSide.DoneChangingState();
                }
            }
        }

        /// <summary>
        /// True when CROS is active and either side's style key is "CIC".
        /// </summary>
        public bool EitherSideIsCrosCIC { get { return LeftSideIsCrosCIC || RightSideIsCrosCIC; } }
        /// <summary>
        /// Requires CROS to be active on either side, not only the left one, and the left style key
        /// to equal "CIC" exactly.
        /// </summary>
        public bool LeftSideIsCrosCIC
        {
            get
            {
                return CrosTransmitterSide != Side.None &&
                    LeftViewModel.SelectedStyle != null &&
                    LeftViewModel.SelectedStyle.Key == "CIC";
            }
        }
        /// <summary>
        /// Same test as LeftSideIsCrosCIC, applied to the right side's style.
        /// </summary>
        public bool RightSideIsCrosCIC
        {
            get
            {
                return CrosTransmitterSide != Side.None &&
                    RightViewModel.SelectedStyle != null &&
                    RightViewModel.SelectedStyle.Key == "CIC";
            }
        }

        /// <summary>
        /// Runs a chain of gates and returns false at the first one that fails: the UI feature, an
        /// instrument selected on both sides, and the catalog ID. It then fetches both sides'
        /// configurations, sets right as transmitter and left as receiver, and requires a
        /// Compatible binaural result plus equal tiers. The getter writes CrosDeviceType on the
        /// configurations it fetches.
        /// </summary>
        public bool SelectedInstrumentsSupportCros
        {
            get
            {
                if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.EnableCross))
                    return false;

                if (!RightProductSelectionSide.HasSelectedInstrument ||
                    !LeftProductSelectionSide.HasSelectedInstrument)
                {
                    return false;
                }

                if (ProductSelectionManager.CatalogID == 777)
                    return false;

                IHearingAidSelectionConfiguration rightSelectionConfig = RightProductSelectionSide.GetSelectedHearingAidSelectionConfiguration();
                rightSelectionConfig.CrosDeviceType = CrosDeviceType.CrosTransmitter;

                IHearingAidSelectionConfiguration leftSelectionConfig = LeftProductSelectionSide.GetSelectedHearingAidSelectionConfiguration();
                leftSelectionConfig.CrosDeviceType = CrosDeviceType.CrosReceiver;

                // When one side has no firmware configuration, the other side's configuration is
                // passed for it. CannotDoBinauralFitting passes each side's own firmware instead.
                BinauralCompatibilityResult compatibility = ReadabilityRules.IsBinauralCompatible(
                    rightSelectionConfig.HearingAidConfiguration,
                    rightSelectionConfig.FirmwareConfiguration ?? leftSelectionConfig.FirmwareConfiguration,
                    leftSelectionConfig.HearingAidConfiguration,
                    leftSelectionConfig.FirmwareConfiguration ?? rightSelectionConfig.FirmwareConfiguration,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false
                    );

                // Even a compatible pair fails the CROS check when the two tiers differ.
                bool matchingTier = rightSelectionConfig.Tier == leftSelectionConfig.Tier;

                return compatibility == BinauralCompatibilityResult.Compatible && matchingTier;
            }
        }

        /// <summary>
        /// Fills a translated template with the left product name, using the current culture.
        /// </summary>
        public string LeftSideOnlyText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.SELECTIONVIEW_SIMULATE_SIDES_LEFT), LeftProductSelectionSide.SelectedInstrumentProductName);
            }
        }

        /// <summary>
        /// Fills a translated template with the right product name, using the current culture.
        /// </summary>
        public string RightSideOnlyText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.SELECTIONVIEW_SIMULATE_SIDES_LEFT), RightProductSelectionSide.SelectedInstrumentProductName);
            }
        }

        /// <summary>
        /// Passes the right product name as {0} and the left as {1} to the translated template.
        /// </summary>
        public string BothSidesText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.SELECTIONVIEW_SIMULATE_SIDES_BOTH), RightProductSelectionSide.SelectedInstrumentProductName, LeftProductSelectionSide.SelectedInstrumentProductName);
            }
        }

        /// <summary>
        /// Linking requires binaural mode, so any change of the model's current side can link or
        /// unlink the pair.
        /// </summary>
        private void Model_SideChanged(object sender, EventArgs e)
        {
            UpdateSidesAreLinked();
        }

        /// <summary>
        /// When the sides are linked, copies the new left style to the right by Text; the right
        /// side gets null if it has no style with that text. It then re-checks CROS support,
        /// binaural compatibility and linking, and refreshes the bindings and features. This
        /// handler does not unsubscribe the opposite handler, unlike the receiver and firmware
        /// handlers.
        /// </summary>
        private void _SelectedStyleLeftChanged(object sender, EventArgs e)
        {
            if (SidesAreLinked && LeftViewModel.SelectedStyle != null)
                RightViewModel.SelectedStyle = RightViewModel.Styles.FirstOrDefault(s => s.Text == LeftViewModel.SelectedStyle.Text);
            ResetCrosStateIfCrosNotSupported();
            CheckForSideCompatibility();
            UpdateSidesAreLinked();

            OnPropertyChanged("Options");
            OnPropertyChanged("LeftSideOnlyText");
            OnPropertyChanged("RightSideOnlyText");
            OnPropertyChanged("BothSidesText");
            OnPropertyChanged("SelectedInstrumentsSupportCros");
            OnPropertyChanged("LeftSideIsCrosCIC");
            OnPropertyChanged("RightSideIsCrosCIC");
            OnPropertyChanged("EitherSideIsCrosCIC");
            OnPropertyChanged("LeftProductFamilyName");
            OnPropertyChanged("RightProductFamilyName");
            this.RefreshFeatures();
        }

        /// <summary>
        /// Mirror of _SelectedStyleLeftChanged, with the right side as the source.
        /// </summary>
        private void _SelectedStyleRightChanged(object sender, EventArgs e)
        {
            if (SidesAreLinked && RightViewModel.SelectedStyle != null)
                LeftViewModel.SelectedStyle = LeftViewModel.Styles.FirstOrDefault(s => s.Text == RightViewModel.SelectedStyle.Text);
            ResetCrosStateIfCrosNotSupported();
            CheckForSideCompatibility();
            UpdateSidesAreLinked();
            OnPropertyChanged("Options");
            OnPropertyChanged("LeftSideOnlyText");
            OnPropertyChanged("RightSideOnlyText");
            OnPropertyChanged("BothSidesText");
            OnPropertyChanged("SelectedInstrumentsSupportCros");
            OnPropertyChanged("LeftSideIsCrosCIC");
            OnPropertyChanged("RightSideIsCrosCIC");
            OnPropertyChanged("EitherSideIsCrosCIC");
            OnPropertyChanged("LeftProductFamilyName");
            OnPropertyChanged("RightProductFamilyName");
            this.RefreshFeatures();
        }

        /// <summary>
        /// Copies the right receiver to the left only when the sides are linked and the right side
        /// is not on its default receiver. The left handler is detached during the assignment, so
        /// the copy does not bounce back to the right. The left side's SidesAreChanging is held
        /// true and restored in finally.
        /// </summary>
        private void _SelectedRicReceiverRightChanged(object sender, EventArgs e)
        {
            if (SidesAreLinked && !RightProductSelectionSide.IsDefaultReceiverSelected)
            {
                LeftViewModel.SidesAreChanging = true;
                try
                {
                    LeftViewModel.SelectedRicReceiverChanged -= new EventHandler(_SelectedRicReceiverLeftChanged);
                    // Matched by Text; the left side gets null when it has no receiver with the
                    // same text.
                    LeftViewModel.SelectedRicReceiver = LeftViewModel.RicReceiverOptions.FirstOrDefault(r => r.Text == RightViewModel.SelectedRicReceiver.Text);
                    LeftViewModel.SelectedRicReceiverChanged += new EventHandler(_SelectedRicReceiverLeftChanged);
                }
                finally
                {
                    LeftViewModel.SidesAreChanging = false;
                }
            }
        }

        /// <summary>
        /// Mirror of _SelectedRicReceiverRightChanged, copying the left receiver to the right.
        /// </summary>
        private void _SelectedRicReceiverLeftChanged(object sender, EventArgs e)
        {
            if (SidesAreLinked && !LeftProductSelectionSide.IsDefaultReceiverSelected)
            {
                RightViewModel.SidesAreChanging = true;
                try
                {
                    RightViewModel.SelectedRicReceiverChanged -= new EventHandler(_SelectedRicReceiverRightChanged);
                    RightViewModel.SelectedRicReceiver = RightViewModel.RicReceiverOptions.FirstOrDefault(r => r.Text == LeftViewModel.SelectedRicReceiver.Text);
                    RightViewModel.SelectedRicReceiverChanged += new EventHandler(_SelectedRicReceiverRightChanged);
                }
                finally
                {
                    RightViewModel.SidesAreChanging = false;
                }
            }
        }

        /// <summary>
        /// Detaches itself for its whole run as well as detaching the left handler. This means a
        /// change that cascades from left back to right cannot re-enter here, and the handler
        /// reattaches itself at the end.
        /// </summary>
        private void _SelectedUserControlRightChanged(object sender, EventArgs e)
        {
            RightViewModel.SelectedUserControlChanged -= new EventHandler(_SelectedUserControlRightChanged);

            if (SidesAreLinked)
            {
                LeftViewModel.SidesAreChanging = true;
                try
                {
                    LeftViewModel.SelectedUserControlChanged -= new EventHandler(_SelectedUserControlLeftChanged);
                    // Matched by Key; the left side gets null when no user control has that key.
                    LeftViewModel.SelectedUserControl = LeftViewModel.UserControls.FirstOrDefault(vc => vc.Key == RightViewModel.SelectedUserControl.Key);
                    LeftViewModel.SelectedUserControlChanged += new EventHandler(_SelectedUserControlLeftChanged);
                }
                finally
                {
                    LeftViewModel.SidesAreChanging = false;
                }
            }

            RightViewModel.SelectedUserControlChanged += new EventHandler(_SelectedUserControlRightChanged);
        }

        /// <summary>
        /// Mirror of _SelectedUserControlRightChanged, with the left side as the source.
        /// </summary>
        private void _SelectedUserControlLeftChanged(object sender, EventArgs e)
        {
            LeftViewModel.SelectedUserControlChanged -= new EventHandler(_SelectedUserControlLeftChanged);

            if (SidesAreLinked)
            {
                RightViewModel.SidesAreChanging = true;
                try
                {
                    RightViewModel.SelectedUserControlChanged -= new EventHandler(_SelectedUserControlRightChanged);
                    RightViewModel.SelectedUserControl = RightViewModel.UserControls.FirstOrDefault(vc => vc.Key == LeftViewModel.SelectedUserControl.Key);
                    RightViewModel.SelectedUserControlChanged += new EventHandler(_SelectedUserControlRightChanged);
                }
                finally
                {
                    RightViewModel.SidesAreChanging = false;
                }
            }

            LeftViewModel.SelectedUserControlChanged += new EventHandler(_SelectedUserControlLeftChanged);
        }

        /// <summary>
        /// When the sides are linked, selects the left matrix with the same Key as the selected
        /// right matrix. When no left matrix matches, the Value check leaves the left selection as
        /// it was.
        /// </summary>
        private void _SelectedMatrixRightChanged(object sender, EventArgs e)
        {
            if (SidesAreLinked)
            {
                LeftViewModel.SidesAreChanging = true;
                try
                {
                    LeftViewModel.SelectedMatrixChanged -= new EventHandler(_SelectedMatrixLeftChanged);

                    // First requires one right matrix to be marked Selected.
                    var rightMatrixKey = RightViewModel.RightMatrices.First(m => m.Value.Selected).Key;
                    var compatibleleftMatrix = LeftViewModel.LeftMatrices.FirstOrDefault(m => m.Key == rightMatrixKey);
                    if (compatibleleftMatrix.Value != null)
                    {
                        compatibleleftMatrix.Value.Selected = true;
                    }

                    LeftViewModel.SelectedMatrixChanged += new EventHandler(_SelectedMatrixLeftChanged);
                }
                finally
                {
                    LeftViewModel.SidesAreChanging = false;
                }
            }
            // Tests the raw field, not SidesAreLinked. So when PreventSideLinking is set while the
            // field is true, neither branch of this handler runs.
            if (!_sidesAreLinked)
            {
                // The binaural check is queued on the current dispatcher at DataBind priority, so
                // it runs after this handler returns. When the pair has become incompatible, the
                // left side (the one that did not change) is cleared.
                Action syncAction = () => { CheckBinauralRules(FittingSide.Right); };
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, syncAction);
            }
        }

        /// <summary>
        /// Mirror of _SelectedMatrixRightChanged. An incompatible pair after a left matrix change
        /// clears the right side.
        /// </summary>
        private void _SelectedMatrixLeftChanged(object sender, EventArgs e)
        {
            if (SidesAreLinked)
            {
                RightViewModel.SidesAreChanging = true;
                try
                {
                    RightViewModel.SelectedMatrixChanged -= new EventHandler(_SelectedMatrixRightChanged);

                    var leftMatrixKey = LeftViewModel.LeftMatrices.First(m => m.Value.Selected).Key;
                    var compatibleRightMatrix = RightViewModel.RightMatrices.FirstOrDefault(m => m.Key == leftMatrixKey);
                    if (compatibleRightMatrix.Value != null)
                    {
                        compatibleRightMatrix.Value.Selected = true;
                    }

                    RightViewModel.SelectedMatrixChanged += new EventHandler(_SelectedMatrixRightChanged);
                }
                finally
                {
                    RightViewModel.SidesAreChanging = false;
                }
            }

            if (!_sidesAreLinked)
            {
                Action syncAction = () => { CheckBinauralRules(FittingSide.Left); };
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, syncAction);
            }
        }

        /// <summary>
        /// A circuit option change only rebuilds the feature lists. It does not re-check
        /// compatibility or CROS.
        /// </summary>
        private void CircuitOptionCheckedChanged(object sender, EventArgs e)
        {
            UpdateFeatureLists();
        }

        /// <summary>
        /// Returns early when the left side has no firmware list. Otherwise both firmware handlers
        /// stay detached while the left selection is set to the entry whose Key matches the right
        /// selection, or to null if none does.
        /// </summary>
        private void SelectedFirmwareRightChanged(object sender, EventArgs e)
        {
            if (LeftViewModel.LeftFirmwareConfigs  == null)
            {
                return;
            }

            RightViewModel.SelectedFirmwareChanged -= new EventHandler(SelectedFirmwareRightChanged);
            LeftViewModel.SidesAreChanging = true;
            try
            {
                LeftViewModel.SelectedFirmwareChanged -= new EventHandler(SelectedFirmwareLeftChanged);
               LeftViewModel.LeftFirmwareConfigs.SelectedItem = LeftViewModel.LeftFirmwareConfigs.FirstOrDefault(vc => vc.Key == RightViewModel.RightFirmwareConfigs.SelectedItem.Key);
                LeftViewModel.SelectedFirmwareChanged += new EventHandler(SelectedFirmwareLeftChanged);
            }
            finally
            {
                LeftViewModel.SidesAreChanging = false;
            }
            RightViewModel.SelectedFirmwareChanged += new EventHandler(SelectedFirmwareRightChanged);
        }

        /// <summary>
        /// Mirror of SelectedFirmwareRightChanged, copying the left firmware choice to the right.
        /// </summary>
        private void SelectedFirmwareLeftChanged(object sender, EventArgs e)
        {
            if (RightViewModel.RightFirmwareConfigs == null)
            {
                return;
            }

            LeftViewModel.SelectedFirmwareChanged -= new EventHandler(SelectedFirmwareLeftChanged);
            RightViewModel.SidesAreChanging = true;
            try
            {
                RightViewModel.SelectedFirmwareChanged -= new EventHandler(SelectedFirmwareRightChanged);
                RightViewModel.RightFirmwareConfigs.SelectedItem = RightViewModel.RightFirmwareConfigs.FirstOrDefault(vc => vc.Key == LeftViewModel.LeftFirmwareConfigs.SelectedItem.Key);
                RightViewModel.SelectedFirmwareChanged += new EventHandler(SelectedFirmwareRightChanged);
            }
            finally
            {
                RightViewModel.SidesAreChanging = false;
            }
            LeftViewModel.SelectedFirmwareChanged += new EventHandler(SelectedFirmwareLeftChanged);
        }

        /// <summary>
        /// When the sides are linked, the left group and item are made equal to the right before
        /// either product is applied, left first. _sidesAreChanging stays set during the copy, and
        /// finally clears it even when a step throws.
        /// </summary>
        private void ProductSelectionManager_SelectedProductRightChanged(object sender, EventArgs e)
        {
            try
            {
                _sidesAreChanging = true;
                if (SidesAreLinked)
                {
                    ProductSelectionManager.SelectedProductGroupLeft = ProductSelectionManager.SelectedProductGroupRight;
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft = ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight;
                    // The two SetSelectedProduct calls run one after the other, not nested, so the
                    // _userInteractionBeingProcessed guard does not block the second call.
                    SetSelectedProductLeft(ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft);
                }
                SetSelectedProductRight(ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight);

                // The flag is cleared before UpdateSidesAreLinked runs; otherwise that call would
                // return without re-evaluating the link.
                _sidesAreChanging = false;
                RefreshFeatures();
                UpdateSidesAreLinked();
                ResetCrosStateIfCrosNotSupported();
            }
            finally
            {
                _sidesAreChanging = false;
            }
        }

        /// <summary>
        /// Mirror of ProductSelectionManager_SelectedProductRightChanged, with the left selection
        /// as the source.
        /// </summary>
        private void ProductSelectionManager_SelectedProductLeftChanged(object sender, EventArgs e)
        {
            try
            {
                _sidesAreChanging = true;
                if (SidesAreLinked)
                {
                    ProductSelectionManager.SelectedProductGroupRight = ProductSelectionManager.SelectedProductGroupLeft;
                    ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight = ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft;
                    SetSelectedProductRight(ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft);
                }
                SetSelectedProductLeft(ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft);
                _sidesAreChanging = false;
                RefreshFeatures();
                UpdateSidesAreLinked();
                ResetCrosStateIfCrosNotSupported();
            }
            finally
            {
                _sidesAreChanging = false;
            }
        }

        /// <summary>
        /// An audiogram change can only affect the warning, so only that property is raised again.
        /// </summary>
        private void AudiogramViewModel_AudiogramUpdated(object sender, EventArgs e)
        {
            OnPropertyChanged("ShowAudiogramWarning");
        }

        #region COMMANDS

        #region RemoveRightDeviceCommand

        public ICommand RemoveRightDeviceCommand { get; private set; }
        public ICommand RemoveLeftDeviceCommand { get; private set; }

        /// <summary>
        /// If CROS is active and the left side can change state, CROS is switched off before the
        /// right device is removed, since CROS needs both sides. If the left side cannot change
        /// state, CROS is not turned off here; RefreshFeatures can still reset it later once
        /// support is lost.
        /// </summary>
        private void ExecuteRemoveRightDeviceCommand(object parameter)
        {
            if (CrosTransmitterSide != Side.None)
            {
                if (LeftProductSelectionSide.OkayToChangeState())
                {
                    CrosTransmitterSide = Side.None;
                    OnPropertyChanged("CrosTransmitterRightSideChecked");
                    OnPropertyChanged("CrosTransmitterLeftSideChecked");
                    LeftProductSelectionSide.DoneChangingState();
                }
            }

            // Clearing goes through the side view model's own command, so that side's normal clear
            // logic runs.
            RightViewModel.ClearSelectionCommand.Execute(null);
            
            RefreshFeatures();
            UpdateSidesAreLinked();
            OnPropertyChanged("Options");
            OnPropertyChanged("LeftSideOnlyText");
            OnPropertyChanged("RightSideOnlyText");
            OnPropertyChanged("BothSidesText");
            OnPropertyChanged("SidesAreLinked");
            OnPropertyChanged("CanSimulate");
        }

        /// <summary>
        /// Mirror of ExecuteRemoveRightDeviceCommand; it asks the right side before turning CROS
        /// off and then clears the left device.
        /// </summary>
        private void ExecuteRemoveLeftDeviceCommand(object parameter)
        {
            if (CrosTransmitterSide != Side.None)
            {
                if (RightProductSelectionSide.OkayToChangeState())
                {
                    CrosTransmitterSide = Side.None;
                    OnPropertyChanged("CrosTransmitterRightSideChecked");
                    OnPropertyChanged("CrosTransmitterLeftSideChecked");
                    RightProductSelectionSide.DoneChangingState();
                }
            }

            LeftViewModel.ClearSelectionCommand.Execute(null);
         
            RefreshFeatures();
            UpdateSidesAreLinked();
            OnPropertyChanged("Options");
            OnPropertyChanged("LeftSideOnlyText");
            OnPropertyChanged("RightSideOnlyText");
            OnPropertyChanged("BothSidesText");
            OnPropertyChanged("SidesAreLinked");
            OnPropertyChanged("CanSimulate");
        }

        #endregion

        #region AddRightDeviceCommand

        public ICommand AddRightDeviceCommand { get; private set; }
        public ICommand AddLeftDeviceCommand { get; private set; }

        /// <summary>
        /// With no device on either side, this acts like a right product change. Otherwise it
        /// copies the left setup onto the right. Style text, receiver text, matrix display text,
        /// the checked user control key and circuit option states are captured first, because
        /// applying a product can reset them. The product is then mirrored and each captured
        /// setting is restored on both sides.
        /// </summary>
        private void ExecuteAddRightDeviceCommand(object parameter)
        {
            if (!LeftViewModel.HasDevice && !RightViewModel.HasDevice)
            {
                ProductSelectionManager_SelectedProductRightChanged(this, null);
                return;
            }

            try
            {
                _addDeviceInProgress = true;
                // The manager events are detached so assigning the groups below does not run the
                // linking handlers. The finally block reattaches them.
                ProductSelectionManager.SelectedProductRightChanged -= ProductSelectionManager_SelectedProductRightChanged;
                ProductSelectionManager.SelectedProductLeftChanged -= ProductSelectionManager_SelectedProductLeftChanged;
                string styleText = LeftViewModel.SelectedStyle.Text;

                // An empty string means there is no receiver to restore; the restore step below
                // checks for that.
                var ricReceiverText = LeftViewModel.SelectedRicReceiver == null ? String.Empty : LeftViewModel.SelectedRicReceiver.Text;

                var matrixText = LeftViewModel.LeftMatrices.FirstOrDefault(m => m.Value.Selected).Value.TextDisplay;

                var userControl = LeftViewModel.UserControls.FirstOrDefault(vc => vc.Checked);
                string userControlKey = string.Empty;
                if (userControl != null)
                {
                    userControlKey = userControl.Key;
                }
                // Dictionary.Add throws on a repeated key, so the left circuit option keys must be
                // unique.
                Dictionary<string, bool> optionsSettings = new Dictionary<string, bool>();
                foreach (var circuitOption in LeftViewModel.CircuitOptions)
                {
                    optionsSettings.Add(circuitOption.Key, circuitOption.Checked);
                }

                // The right side is given the left group object itself, and the left item as its
                // selected item.
                ProductSelectionManager.SelectedProductGroupRight = ProductSelectionManager.SelectedProductGroupLeft;
                ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight =
                    ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft;
                // Both products are applied while _addDeviceInProgress is true, so neither
                // SetSelectedProduct call clears the other side for being incompatible.
                SetSelectedProductLeft(ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft);
                SetSelectedProductRight(ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight);

                // Restored by Text; a side without that style gets null.
                LeftViewModel.SelectedStyle = LeftViewModel.Styles.FirstOrDefault(s => s.Text == styleText);
                RightViewModel.SelectedStyle = RightViewModel.Styles.FirstOrDefault(s => s.Text == styleText);

                if (!string.IsNullOrEmpty(ricReceiverText))
                {
                    LeftViewModel.SelectedRicReceiver = LeftViewModel.RicReceiverOptions.FirstOrDefault(r => r.Text == ricReceiverText);
                    RightViewModel.SelectedRicReceiver = RightViewModel.RicReceiverOptions.FirstOrDefault(r => r.Text == ricReceiverText);
                }

                UpdateCircuitOptions(LeftViewModel, optionsSettings);
                UpdateCircuitOptions(RightViewModel, optionsSettings);

                // A matrix is restored on a side only when that side has a matrix with the same
                // display text.
                if (LeftViewModel.LeftMatrices.Any(m => m.Value.TextDisplay == matrixText))
                {
                    LeftViewModel.LeftMatrices.First(m => m.Value.TextDisplay == matrixText).Value.Selected = true;
                }
                if (RightViewModel.RightMatrices.Any(m => m.Value.TextDisplay == matrixText))
                {
                    RightViewModel.RightMatrices.First(m => m.Value.TextDisplay == matrixText).Value.Selected = true;
                }

                // The user control is restored by Key, and only on sides that offer it.
                if (!string.IsNullOrEmpty(userControlKey))
                {
                    if (LeftViewModel.UserControls.Any(vc => vc.Key == userControlKey))
                    {
                        LeftViewModel.SelectedUserControl = LeftViewModel.UserControls.First(vc => vc.Key == userControlKey);
                    }
                    if (RightViewModel.UserControls.Any(vc => vc.Key == userControlKey))
                    {
                        RightViewModel.SelectedUserControl = RightViewModel.UserControls.First(vc => vc.Key == userControlKey);
                    }
                }

                // UpdateSidesAreLinked is not called here because the SetSelectedProduct calls
                // above already ran it.
                RefreshFeatures();
                OnPropertyChanged("Options");
                OnPropertyChanged("LeftSideOnlyText");
                OnPropertyChanged("RightSideOnlyText");
                OnPropertyChanged("BothSidesText");
                OnPropertyChanged("SidesAreLinked");
                OnPropertyChanged("CanSimulate");

            }
            finally
            {
                ProductSelectionManager.SelectedProductRightChanged += ProductSelectionManager_SelectedProductRightChanged;
                ProductSelectionManager.SelectedProductLeftChanged += ProductSelectionManager_SelectedProductLeftChanged;
                _addDeviceInProgress = false;
            }
        }

        /// <summary>
        /// Mirror of ExecuteAddRightDeviceCommand, copying the right setup onto the left.
        /// </summary>
        private void ExecuteAddLeftDeviceCommand(object parameter)
        {
            if (!LeftViewModel.HasDevice && !RightViewModel.HasDevice)
            {
                ProductSelectionManager_SelectedProductLeftChanged(this, null);
                return;
            }

            try
            {
                _addDeviceInProgress = true;
                ProductSelectionManager.SelectedProductRightChanged -= ProductSelectionManager_SelectedProductRightChanged;
                ProductSelectionManager.SelectedProductLeftChanged -= ProductSelectionManager_SelectedProductLeftChanged;

                string styleText = RightViewModel.SelectedStyle.Text;

                var ricReceiverText = RightViewModel.SelectedRicReceiver == null ? String.Empty : RightViewModel.SelectedRicReceiver.Text;

                var matrixText = RightViewModel.RightMatrices.FirstOrDefault(m => m.Value.Selected).Value.TextDisplay;

                var userControl = RightViewModel.UserControls.FirstOrDefault(vc => vc.Checked);
                string userControlKey = string.Empty;
                if (userControl != null)
                {
                    userControlKey = userControl.Key;
                }

                Dictionary<string, bool> optionsSettings = new Dictionary<string, bool>();
                foreach (var circuitOption in RightViewModel.CircuitOptions)
                {
                    optionsSettings.Add(circuitOption.Key, circuitOption.Checked);
                }

                ProductSelectionManager.SelectedProductGroupLeft = ProductSelectionManager.SelectedProductGroupRight;
                ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft =
                    ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight;
                SetSelectedProductRight(ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight);
                SetSelectedProductLeft(ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft);

                RightViewModel.SelectedStyle = RightViewModel.Styles.FirstOrDefault(s => s.Text == styleText);
                LeftViewModel.SelectedStyle = LeftViewModel.Styles.FirstOrDefault(s => s.Text == styleText);

                if (!string.IsNullOrEmpty(ricReceiverText))
                {
                    RightViewModel.SelectedRicReceiver = RightViewModel.RicReceiverOptions.FirstOrDefault(r => r.Text == ricReceiverText);
                    LeftViewModel.SelectedRicReceiver = LeftViewModel.RicReceiverOptions.FirstOrDefault(r => r.Text == ricReceiverText);
                }

                UpdateCircuitOptions(RightViewModel, optionsSettings);
                UpdateCircuitOptions(LeftViewModel, optionsSettings);

                if (RightViewModel.RightMatrices.Any(m => m.Value.TextDisplay == matrixText))
                {
                    RightViewModel.RightMatrices.First(m => m.Value.TextDisplay == matrixText).Value.Selected = true;
                }
                if (LeftViewModel.LeftMatrices.Any(m => m.Value.TextDisplay == matrixText))
                {
                    LeftViewModel.LeftMatrices.First(m => m.Value.TextDisplay == matrixText).Value.Selected = true;
                }

                if (!string.IsNullOrEmpty(userControlKey))
                {
                    if (RightViewModel.UserControls.Any(vc => vc.Key == userControlKey))
                    {
                        RightViewModel.SelectedUserControl = RightViewModel.UserControls.First(vc => vc.Key == userControlKey);
                    }
                    if (LeftViewModel.UserControls.Any(vc => vc.Key == userControlKey))
                    {
                        LeftViewModel.SelectedUserControl = LeftViewModel.UserControls.First(vc => vc.Key == userControlKey);
                    }
                }

                RefreshFeatures();
                OnPropertyChanged("Options");
                OnPropertyChanged("LeftSideOnlyText");
                OnPropertyChanged("RightSideOnlyText");
                OnPropertyChanged("BothSidesText");
                OnPropertyChanged("SidesAreLinked");
                OnPropertyChanged("CanSimulate");

            }
            finally
            {
                _addDeviceInProgress = false;
                ProductSelectionManager.SelectedProductRightChanged += ProductSelectionManager_SelectedProductRightChanged;
                ProductSelectionManager.SelectedProductLeftChanged += ProductSelectionManager_SelectedProductLeftChanged;
            }
        }

        /// <summary>
        /// Copies the checked state for each key found in optionsSettings and leaves the others
        /// unchanged. For example, settings {A: true} applied to options A and B check A and leave
        /// B as it was.
        /// </summary>
        private void UpdateCircuitOptions(ProductSelectionSideViewModel sideViewModel, Dictionary<string, bool> optionsSettings)
        {
            foreach (var circuitOption in sideViewModel.CircuitOptions)
            {
                if (optionsSettings.ContainsKey(circuitOption.Key))
                {
                    circuitOption.Checked = optionsSettings[circuitOption.Key];
                }
            }
        }
        #endregion

        #region SimulateCommand
        public DelegateCommand SimulateCommand { get; private set; }
        /// <summary>
        /// Starts the benchmark timer and holds a full UI-blocking context, which the using block
        /// releases, while navigating to the simulate fitting. A CancelException is logged at debug
        /// level and swallowed; other exceptions propagate. Either way, CanExecuteChanged is raised
        /// in finally.
        /// </summary>
        private void ExecuteSimulate(object parameter)
        {
            BenchmarkController.StartSimulationTimer();
            using (AppController.Instance.AcquireFullUIBlockingContext(true, true))
            {
                IBasicLog simulateProductLog = BasicLogManager.GetLogger(GetType());
                try
                {
                    simulateProductLog.Info(simulateProductLog.MakeSummaryString("Starting Simulation fitting"));
                    AppController.Instance.NavigateToFitting(FittingViewType.SimulateFitting);
                }
                catch (CancelException)
                {
                    simulateProductLog.Debug("Simulate Fitting canceled");
                }
               finally
               {
                    SimulateCommand.FireCanExecuteChanged();
                }
           }
        }
        #endregion

        #region StartOverCommand
        public DelegateCommand StartOverCommand { get; private set; }
        /// <summary>
        /// Ends the session without prompts and passes navigation back to hearing aid selection as
        /// the callback. It then turns CROS off on this instance and raises the checkbox
        /// properties.
        /// </summary>
        private void ExecuteStartOver(object parameter)
        {
            AppController.Instance.ForceExitSessionWithoutPrompts(() => AppController.Instance.NavigateToSelection(SelectionViewType.HASelect));
            CrosTransmitterSide = Side.None;
            OnPropertyChanged("CrosTransmitterRightSideChecked");
            OnPropertyChanged("CrosTransmitterLeftSideChecked");
        }
        #endregion

        #endregion

        #endregion

        #region PROPERTIES

        /// <summary>
        /// While this is true, CannotDoBinauralFitting always returns false, so no side is cleared
        /// for incompatibility.
        /// </summary>
        public bool InitialNavigateInProgress { get; set; }
        public ProductSelectionSideViewModel LeftViewModel { get; private set; }
        public ProductSelectionSideViewModel RightViewModel { get; private set; }

        /// <summary>
        /// True when any side that has a device and is not the CROS transmitter has an invalid
        /// audiogram. For example, if only the right side has a device and it is the transmitter,
        /// the result is false even when its audiogram is invalid.
        /// </summary>
        public bool ShowAudiogramWarning
        {
            get
            {
                bool retValue = false;

                if (RightViewModel.HasDevice)
                {
                    retValue |= (CrosTransmitterRightSideChecked == false &&
                                 RightViewModel.AudiogramViewModel.IsAudiogramInvalid(FittingSide.Right));
                }
                if (LeftViewModel.HasDevice)
                {
                    retValue |= (CrosTransmitterLeftSideChecked == false &&
                                 LeftViewModel.AudiogramViewModel.IsAudiogramInvalid(FittingSide.Left));
                }
                return retValue;
            }
        }

        /// <summary>
        /// Reports a preview only while the sides are linked; the stored value is kept either way.
        /// </summary>
        public bool IsReceiverTypeComboPreviewed
        {
            get { return SidesAreLinked && _isReceiverTypeComboPreviewed; } 
            set { SetProperty(ref _isReceiverTypeComboPreviewed, value); }
        }

        public bool IsMatrixComboPreviewed
        {
            get { return SidesAreLinked && _isMatrixComboPreviewed; } 
            set { SetProperty(ref _isMatrixComboPreviewed, value); }
        }

        /// <summary>
        /// Setting this raises PropertyChanged through SetProperty. A change in PreventSideLinking
        /// also changes the value read here but raises nothing.
        /// </summary>
        public bool SidesAreLinked
        {
            get { return !PreventSideLinking && _sidesAreLinked; }
            set { SetProperty(ref _sidesAreLinked, value); }
        }

        // Allows UI to disable Simulate button if neither side has an instrument to simulate
        public bool CanSimulate
        {
            // True when either side has a device.
            get { return LeftViewModel.HasDevice || RightViewModel.HasDevice; }
        }
        public ProductSelectionManager ProductSelectionManager { get; private set; }
        public ProductSelectionSide LeftProductSelectionSide { get; private set; }
        public ProductSelectionSide RightProductSelectionSide { get; private set; }
        public ProductGroups ProductGroups
	    {
            get { return ProductSelectionManager.ProductGroups; }
	    }
        // Carries the situation where we got changed over from cross.
        public static Side? PreviousCrosTransmitterSide { get; set; }

        public SelectionModel Model { get; private set; }

        /// <summary>
        /// Builds a new list of merged rows on every read. With two devices, keys present on both
        /// sides become paired rows, followed by left-only and then right-only rows. For example,
        /// left A, B and right B, C give rows B (paired), A (left), C (right). With one device, all
        /// rows come from that side; with none, the list is empty.
        /// </summary>
        public List<CircuitOption> Options
        {
            get
            {
                var combinedOptions = new List<CircuitOption>();
                var combined = new List<ISelectionInputWrapper>();
                var left = new List<ISelectionInputWrapper>();
                var right = new List<ISelectionInputWrapper>();

                if (LeftViewModel.HasDevice && RightViewModel.HasDevice)
                {
                    combined = LeftViewModel.CircuitOptions.Where(L => RightViewModel.CircuitOptions.Any(R => L.Key == R.Key)).ToList();

                    left = LeftViewModel.CircuitOptions.Where(L => !RightViewModel.CircuitOptions.Any(R => L.Key == R.Key)).ToList();

                    right = RightViewModel.CircuitOptions.Where(R => !LeftViewModel.CircuitOptions.Any(L => L.Key == R.Key)).ToList();
                }
                else if (LeftViewModel.HasDevice)
                {
                    left = LeftViewModel.CircuitOptions.ToList();
                }
                else if (RightViewModel.HasDevice)
                {
                    right = RightViewModel.CircuitOptions.ToList();
                }

                foreach (var circuitOption in combined)
                {
                    // Each row gets a lambda instead of a fixed value, so it reads SidesAreLinked
                    // as it is at the time of use.
                    combinedOptions.Add(new CircuitOption(circuitOption,
                        RightViewModel.CircuitOptions.FirstOrDefault(o => o.Key == circuitOption.Key), Model, () => SidesAreLinked));

                }
                foreach (var circuitOption in left)
                {
                    combinedOptions.Add(new CircuitOption(circuitOption, null, Model, () => SidesAreLinked));
                }
                foreach (var circuitOption in right)
                {
                    combinedOptions.Add(new CircuitOption(null, circuitOption, Model, () => SidesAreLinked));
                }

                return combinedOptions;
            }
        }

        #region Layout Adjustments

        /// <summary>
        /// Should the Tier column be visible to the user?
        /// </summary>
        public bool SupportsProductSelectionTier
        {
            get
            {
                return UIConfigurationManager.SupportsUIConfigurationFeature(
                    UIConfigurationFeature.EnableProductSelectionTier);
            }
        }

        /// <summary>
        /// Should the Style column be displayed to the user?
        /// </summary>
        public bool SupportsProductSelectionStyle
        {
            get
            {
                return UIConfigurationManager.SupportsUIConfigurationFeature(
                    UIConfigurationFeature.EnableProductSelectionStyle);
            }
        }
        #endregion

        /// <summary>
        /// Joins ProductProfile and Tier with no separator. When the side is null, the
        /// null-conditional chain yields null, and the result is an empty string.
        /// </summary>
        public string LeftProductFamilyName
        {
            get
            {
                return $"{LeftProductSelectionSide?.SelectedInstrumentConfig.MarketedHearingAidConfiguration.ProductProfile}{LeftProductSelectionSide?.SelectedInstrumentConfig.MarketedHearingAidConfiguration.Tier}";
            }
        }

        /// <summary>
        /// Same as LeftProductFamilyName, for the right side.
        /// </summary>
        public string RightProductFamilyName
        {
            get
            {
                return $"{RightProductSelectionSide?.SelectedInstrumentConfig.MarketedHearingAidConfiguration.ProductProfile}{RightProductSelectionSide?.SelectedInstrumentConfig.MarketedHearingAidConfiguration.Tier}";
            }
        }

        public bool ShowProductFamilyToolTip
        {
            get { return _showProductFamilyToolTip; }
            set { SetProperty(ref _showProductFamilyToolTip, value); }
        }

        #region BaseSelectionModel Methods

        public FittingSide SupportedSide
        {
            get { return FittingSide.Binaural; }
        }

        /// <summary>
        /// Writes through to the model and raises CurrentSide.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return Model.CurrentSide; }
            set 
            {
                Model.CurrentSide = value;
                OnPropertyChanged("CurrentSide");
            }
        }

        /// <summary>
        /// Changing side is allowed only while no CROS transmitter side is active.
        /// </summary>
        public bool AllowSideChange
        {
            get { return CrosTransmitterSide == Side.None; }
        }

        public bool IsBinauralSupported { get { return true; } }

        public bool DisplayBinauralToggleButton { get { return true; } }
        #endregion

        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Does nothing while _sidesAreChanging is set. The sides are linked only when the fitting
        /// is binaural, both sides use the same selected ProductItem (compared with ==), and both
        /// styles exist with equal Text. For example, the same item with styles "RIC" and "RIC" in
        /// binaural mode links the sides; switching the model to Left unlinks them.
        /// </summary>
        private void UpdateSidesAreLinked()
        {
            if (_sidesAreChanging) return;

            SidesAreLinked = (Model.CurrentSide == FittingSide.Binaural) 
                && (ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft == ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight)
                && (LeftViewModel.SelectedStyle != null && RightViewModel.SelectedStyle != null && LeftViewModel.SelectedStyle.Text == RightViewModel.SelectedStyle.Text);
        }
        
        /// <summary>
        /// Packs which sides have a device into a pair and passes its NonDefaultSide to both
        /// audiogram view models.
        /// </summary>
        private void UpdateSidesPresentInFitting()
        {
            Pair<bool> sidesInFitting = new Pair<bool>(LeftViewModel.HasDevice, RightViewModel.HasDevice);
            FittingSide nonDefaultSide = sidesInFitting.NonDefaultSide;
            LeftViewModel.AudiogramViewModel.RefreshAudiograms(nonDefaultSide);
            RightViewModel.AudiogramViewModel.RefreshAudiograms(nonDefaultSide);
        }

        /// <summary>
        /// Arms the matrix fallback that CheckForSideCompatibility uses once and then clears.
        /// </summary>
        internal void OnProductChangeDueToMatrixChangeOccurred()
        {
            _productChangeDueToMatrixChangeOccurred = true;
        }

        private void ResetProductOptionFlags()
        {
            _productChangeDueToMatrixChangeOccurred = false;
        }

        /// <summary>
        /// Does nothing when the pair is compatible. If a matrix-driven change armed the fallback
        /// in binaural mode, both sides move to their last matrix, the flag is cleared and the
        /// check runs once more, now without the fallback. Otherwise one side is cleared: right
        /// when the current side is Left, left for Right or Binaural.
        /// </summary>
        public void CheckForSideCompatibility()
        {
            if (CannotDoBinauralFitting())
            {
                if (_productChangeDueToMatrixChangeOccurred &&
                    Model.CurrentSide == FittingSide.Binaural)
                {
                    var leftSide = LeftViewModel.LeftMatrices;
                    // Indexing with Count - 1 requires each matrix list to be non-empty.
                    leftSide.SelectedItem = leftSide[leftSide.Count - 1];
                    var rightSide = RightViewModel.RightMatrices;
                    rightSide.SelectedItem = rightSide[rightSide.Count - 1];
                    ResetProductOptionFlags();
                    CheckForSideCompatibility();
                }
                else
                {
                    if (Model.CurrentSide == FittingSide.Left)
                    {
                        RightProductSelectionSide.ClearSelection();
                    }
                    else
                    {
                        LeftProductSelectionSide.ClearSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Remembers the checked style and user control, falling back to the right side's when the
        /// left has none and the sides are linked. It then applies the product by ID and re-selects
        /// the same style and user control, matched by key, when the new product offers them. After
        /// that, it clears the right side if the pair is incompatible, the sides are unlinked and
        /// no add-device copy is running, then relinks and notifies.
        /// </summary>
        internal void SetSelectedProductLeft(ProductItem item)
        {
            if (_userInteractionBeingProcessed)
                return;

            _userInteractionBeingProcessed = true;

            try
            {
                var previousLeftStyle = LeftProductSelectionSide.Styles.FirstOrDefault(s => s.Checked);
                if (previousLeftStyle == null && SidesAreLinked)
                    previousLeftStyle = RightProductSelectionSide.Styles.FirstOrDefault(s => s.Checked);

                var previousLeftUserControl = LeftProductSelectionSide.UserControls.FirstOrDefault(vc => vc.Checked);
                if (previousLeftUserControl == null && SidesAreLinked)
                    previousLeftUserControl = RightProductSelectionSide.UserControls.FirstOrDefault(vc => vc.Checked);

                LeftProductSelectionSide.ChooseProductItem(item.ID);

                var currentStyle = previousLeftStyle == null ? null : LeftProductSelectionSide.Styles.FirstOrDefault(s => s.Key == previousLeftStyle.Key);
                if (currentStyle != null)
                {
                    LeftViewModel.SelectedStyle = LeftViewModel.Styles.FirstOrDefault(s => s.Key == currentStyle.Key);
                }

                var currentUserControl = previousLeftUserControl == null ? null : LeftProductSelectionSide.UserControls.FirstOrDefault(vc => vc.Key == previousLeftUserControl.Key);
                if (currentUserControl != null)
                {
                    // The user control is found by Key on the selection side and then selected in
                    // the view model by matching Text.
                    LeftViewModel.SelectedUserControl = LeftViewModel.UserControls.FirstOrDefault(vc => vc.Text == currentUserControl.Text);
                }

                if (CannotDoBinauralFitting() && !SidesAreLinked && !_addDeviceInProgress)
                {
                    RightProductSelectionSide.ClearSelection();
                }

                UpdateSidesAreLinked();
                OnPropertyChanged("CanSimulate");
                OnPropertyChanged("Options");
                OnPropertyChanged("LeftSideOnlyText");
                OnPropertyChanged("RightSideOnlyText");
                OnPropertyChanged("BothSidesText");
                OnPropertyChanged("LeftSideIsCrosCIC");
                OnPropertyChanged("RightSideIsCrosCIC");
                OnPropertyChanged("EitherSideIsCrosCIC");
                OnPropertyChanged("LeftProductFamilyName");
            }
            finally
            {
                _userInteractionBeingProcessed = false;
            }
        }

        /// <summary>
        /// Mirror of SetSelectedProductLeft. An incompatible, unlinked pair clears the left side.
        /// </summary>
        internal void SetSelectedProductRight(ProductItem item)
        {
            if (_userInteractionBeingProcessed)
                return;

            _userInteractionBeingProcessed = true;

            try
            {
                var previousRightStyle = RightProductSelectionSide.Styles.FirstOrDefault(s => s.Checked);
                if (previousRightStyle == null && SidesAreLinked)
                    previousRightStyle = LeftProductSelectionSide.Styles.FirstOrDefault(s => s.Checked);

                var previousRightUserControl = RightProductSelectionSide.UserControls.FirstOrDefault(vc => vc.Checked);
                if (previousRightUserControl == null && SidesAreLinked)
                    previousRightUserControl = LeftProductSelectionSide.UserControls.FirstOrDefault(vc => vc.Checked);

                RightProductSelectionSide.ChooseProductItem(item.ID);


                var currentStyle = previousRightStyle == null ? null : RightProductSelectionSide.Styles.FirstOrDefault(s => s.Key == previousRightStyle.Key);
                if (currentStyle != null)
                {
                    RightViewModel.SelectedStyle = RightViewModel.Styles.FirstOrDefault(s => s.Key == currentStyle.Key);
                }

                var currentUserControl = previousRightUserControl == null ? null : RightProductSelectionSide.UserControls.FirstOrDefault(vc => vc.Key == previousRightUserControl.Key);
                if (currentUserControl != null)
                {
                    RightViewModel.SelectedUserControl = RightViewModel.UserControls.FirstOrDefault(vc => vc.Text == currentUserControl.Text);
                }

                if (CannotDoBinauralFitting() && !SidesAreLinked && !_addDeviceInProgress)
                {
                    LeftProductSelectionSide.ClearSelection();
                }

                UpdateSidesAreLinked();
                OnPropertyChanged("CanSimulate");
                OnPropertyChanged("Options");
                OnPropertyChanged("LeftSideOnlyText");
                OnPropertyChanged("RightSideOnlyText");
                OnPropertyChanged("BothSidesText");
                OnPropertyChanged("LeftSideIsCrosCIC");
                OnPropertyChanged("RightSideIsCrosCIC");
                OnPropertyChanged("EitherSideIsCrosCIC");
                OnPropertyChanged("RightProductFamilyName");
            }
            finally
            {
                _userInteractionBeingProcessed = false;
            }
        }

        /// <summary>
        /// Clears the side opposite the one that changed when the pair cannot be fitted binaurally.
        /// Any other FittingSide value clears nothing.
        /// </summary>
        private void CheckBinauralRules(FittingSide sideChanged)
        {
            if (CannotDoBinauralFitting())
            {
                if (sideChanged == FittingSide.Right)
                {
                    LeftProductSelectionSide.ClearSelection();
                }
                else if (sideChanged == FittingSide.Left)
                {
                    RightProductSelectionSide.ClearSelection();
                }
            }
        }

        /// <summary>
        /// Returns false during the initial navigation and whenever either side lacks a device.
        /// Otherwise it runs the binaural compatibility check with each side's own firmware and no
        /// tier comparison, and returns true for any result other than Compatible.
        /// </summary>
        private bool CannotDoBinauralFitting()
        {
            if (InitialNavigateInProgress == true)
                return false;

            if (LeftViewModel.HasDevice && RightViewModel.HasDevice)
            {
                IHearingAidSelectionConfiguration rightSelectionConfig = RightProductSelectionSide.GetSelectedHearingAidSelectionConfiguration();
                IHearingAidSelectionConfiguration leftSelectionConfig = LeftProductSelectionSide.GetSelectedHearingAidSelectionConfiguration();

                BinauralCompatibilityResult compatibility = ReadabilityRules.IsBinauralCompatible(
                        rightSelectionConfig.HearingAidConfiguration, 
                        rightSelectionConfig.FirmwareConfiguration,
                        leftSelectionConfig.HearingAidConfiguration, 
                        leftSelectionConfig.FirmwareConfiguration,
                        false,
                        false,
                        false,
                        false,
                        false,
                        false
                    );

                return compatibility != BinauralCompatibilityResult.Compatible;
            }

            return false;
        }

        /// <summary>
        /// When the current pair cannot support CROS, the setter clears the IsCrosDevice flags and
        /// the model's side. The checkbox properties are then raised explicitly so their bindings
        /// refresh.
        /// </summary>
        private void ResetCrosStateIfCrosNotSupported()
        {
            if (!SelectedInstrumentsSupportCros)
            {
                CrosTransmitterSide = Side.None;

                CrosTransmitterRightSideChecked = false;
                CrosTransmitterLeftSideChecked = false;
                OnPropertyChanged("CrosTransmitterLeftSideChecked");
                OnPropertyChanged("CrosTransmitterRightSideChecked");
            }
        }
        #endregion
        #region feature updating methods
        /// <summary>
        /// Update the feature information when
        /// the selected secondary device changes
        /// </summary>
        private void RefreshFeatures()
        {
            // The lists are rebuilt before the notifications below, so HasFeatures and
            // SideFeaturesAreDifferent read the new values.
            UpdateFeatureLists();
            OnPropertyChanged("HasFeatures");
            OnPropertyChanged("SideFeaturesAreDifferent");
            OnPropertyChanged("SelectedInstrumentsSupportCros");
            OnPropertyChanged("ShowAudiogramWarning");
            // A product change can remove CROS support, so CROS state is re-checked on every
            // refresh.
            ResetCrosStateIfCrosNotSupported();

            // Device presence may have changed, so the audiograms are refreshed with the new pair.
            UpdateSidesPresentInFitting();
            OnPropertyChanged("CrosTransmitterLeftSideChecked");
            OnPropertyChanged("CrosTransmitterRightSideChecked");
            OnPropertyChanged("SelectedProductGroup");
        }

        /// <summary>
        /// Uses the right side when it has a device, otherwise the left, otherwise none. It shows
        /// the group text when the side features differ and the item text otherwise. With neither
        /// side selected, it returns an empty string.
        /// </summary>
        public string SelectedProductGroup
        {
            get
            {
                var sideProductSelectionSide = RightViewModel.HasDevice ? RightProductSelectionSide :
                    LeftViewModel.HasDevice ? LeftProductSelectionSide : null;
                if (SideFeaturesAreDifferent)
                {
                    return sideProductSelectionSide?.SelectedInstrumentConfig.ProductGroupText ?? "";
                }
                return sideProductSelectionSide?.SelectedInstrumentConfig.ProductItemText ?? "";
            }
        }
        public IReadOnlyList<FeatureText> SharedFeatures
        {
            get { return _sharedFeatures; }
            set { SetProperty(ref _sharedFeatures, value); }
        }
        /// <summary>
        /// True when either side-specific list has at least one entry.
        /// </summary>
        public bool SideFeaturesAreDifferent
        {
            get { return SideSpecificFeatures.Any(features => features != null && features.Count > 0); }
        }

        /// <summary>
        /// True when there are side-specific features or a non-empty shared list.
        /// </summary>
        public bool HasFeatures
        {
            get 
            { 
                return 
                    SideFeaturesAreDifferent || 
                    (SharedFeatures != null && SharedFeatures.Count > 0);
            }
        }
        /// <summary>
        /// With non-empty lists on both sides and different product names, the shared list is the
        /// intersection (distinct, in right-side order). Each side keeps only features not in it,
        /// together with the entry just before each kept feature. For example, right [A, B, C] and
        /// left [A, C, D] give shared [A, C], right [A, B] and left [C, D]. Otherwise both lists
        /// are merged into one shared union with no side-specific entries.
        /// </summary>
        private void UpdateFeatureLists()
        {
            Pair<IReadOnlyList<string>> features = Pair.Create(GetFeaturesFromProductItemSide);
            bool allFeaturesSetContainStrings = features.All(s => s.Count > 0);
            bool instrumentNameSame = (string.Equals(LeftProductSelectionSide.SelectedInstrumentProductName, RightProductSelectionSide.SelectedInstrumentProductName, StringComparison.Ordinal));
            if (allFeaturesSetContainStrings && !instrumentNameSame)
            {
                var sharedFeatures = features.Right.Intersect(features.Left);
                SharedFeatures = FormatFeatureText(sharedFeatures);

                // The results of this transformation contain only
                // unique features, but in the right order if and
                // only if the shared features started off in the
                // right order, which is a risk we're taking.
                var convertedFeatures = features.Convert(FormatFeatureText);
                var leftovers = convertedFeatures.Convert(unfiltered => FilterSharedFeatures(SharedFeatures, unfiltered));
                SideSpecificFeatures.SetValues(leftovers.Left, leftovers.Right);
            }
            else
            {
                // Union keeps the right side's order first and drops repeats. An empty side (for
                // example, one with no configuration) lands here too.
                var sharedFeatures = features.Right.Union(features.Left);
                SharedFeatures = FormatFeatureText(sharedFeatures);
                SideSpecificFeatures.SetValues(new List<FeatureText>(), new List<FeatureText>());
            }
        }

        /// <summary>
        /// Drops features whose Text is in the shared set. Before each kept feature, it adds that
        /// feature's Parent, the entry just before it in its own list, unless the Parent is null or
        /// already added. The kept features therefore appear under the entry that came before them.
        /// </summary>
        private static IReadOnlyList<FeatureText> FilterSharedFeatures(IEnumerable<FeatureText> sharedSource, IEnumerable<FeatureText> uniqueSource)
        {
            var sharedValues = new HashSet<string>(sharedSource.Select(f => f.Text));
            var filteredValues = new List<FeatureText>();
            foreach (FeatureText feature in uniqueSource)
            {
                if (!sharedValues.Contains(feature.Text))
                {
                    if (!(filteredValues.Contains(feature.Parent)) && feature.Parent != null)
                    {
                        filteredValues.Add(feature.Parent);
                    }
                    filteredValues.Add(feature);
                }
            }
                
            return filteredValues;
        }

        /// <summary>
        /// Wraps each string in a FeatureText whose Parent is the FeatureText built just before it;
        /// the first entry has a null Parent. For example, [X, Y] gives X with no parent and Y with
        /// parent X.
        /// </summary>
        private IReadOnlyList<FeatureText> FormatFeatureText(IEnumerable<string> features)
        {
            var holder = new List<FeatureText>();
            FeatureText lastParent = null;
            foreach (string featureString in features)
            {
                var featureText = new FeatureText(featureString, lastParent);
                holder.Add(featureText);
                lastParent = featureText;
            }
            return holder;
        }

        /// <summary>
        /// Copies the selected item's feature strings with ToList, so the edits below do not change
        /// the item's own list. It returns an empty list when the side has no selected
        /// configuration. Otherwise it adjusts the list for connectivity, circuit and target
        /// audience. List.Remove deletes only the first match and does nothing when the entry is
        /// absent.
        /// </summary>
        private IReadOnlyList<string> GetFeaturesFromProductItemSide(Side side)
        {
            // First we get the full feature list for the product item.
            var features =
                (side == Side.Left
                    ? ProductSelectionManager.SelectedProductGroupLeft.SelectedProductItemLeft
                    : ProductSelectionManager.SelectedProductGroupRight.SelectedProductItemRight).Features.ToList();

            ProductSelectionConfiguration conf =
                side == Side.Left
                    ? LeftProductSelectionSide.SelectedInstrumentConfig
                    : RightProductSelectionSide.SelectedInstrumentConfig;

            // The item's features are read before this check, so the selected group and item must
            // already exist even when there is no configuration.
            if (conf == null)
            {
                return new List<string>();
            }

            int index;
            // Applies only when the first connectivity flag tested is set and the second is clear.
            // Each replacement is inserted at the original entry's index before the original is
            // removed, so it takes that entry's place. For example, [P, T, Q] with T at index 1
            // becomes [P, R, T, Q] and then [P, R, Q].
            if((conf.MarketedHearingAidConfiguration.ConnectivityCapabilities & ConnectivityCapabilities.MFi) != 0 && 
                (conf.MarketedHearingAidConfiguration.ConnectivityCapabilities & ConnectivityCapabilities.FMLA) == 0)
            {
                index = features.IndexOf(NGTranslationUtils.GetMelverexString("ProdDesc_NFMIWireless_Telecoil"));

                if (index != -1)
                {
                    features.Insert(index, NGTranslationUtils.GetMelverexString("ProdDesc_2_4_Wireless"));
                }

                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_NFMIWireless_Telecoil"));

                index = features.IndexOf(NGTranslationUtils.GetMelverexString("ProdDesc_NFMIWireless_AuracastCommunication"));

                if (index != -1)
                {
                    features.Insert(index, NGTranslationUtils.GetMelverexString("ProdDesc_Wireless_AuracastCommunication"));
                }

                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_NFMIWireless_AuracastCommunication"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_2_4_WiCROS"));
				features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_E2EPhoneStreaming"));
            }

            // Without GMR in the circuit configuration, this one entry is removed.
            if (!conf.MarketedHearingAidConfiguration.CircuitConfiguration.HasGmr)
            {
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_AutomaticTelephoneResponse"));
            }

            // For this audience, mid-level and low-end tiers get an extra entry inserted before
            // another entry, but only when that other entry is present.
            if (TranslationContext.CurrentTargetAudience == "KIND")
            {
                if (conf.MarketedHearingAidConfiguration.Tier == Tier.MidLevel ||
                    conf.MarketedHearingAidConfiguration.Tier == Tier.LowEnd)
                {
                    index = features.IndexOf(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_TapControl"));
                    if (index != -1)
                    {
                        features.Insert(index, NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_SmartAssistant"));
                    }
                }
            }

            // Target audiences are compared as exact, case-sensitive strings.
            if (TranslationContext.CurrentTargetAudience == "VA" ||
                TranslationContext.CurrentTargetAudience == "Zenrovio China" ||
                TranslationContext.CurrentTargetAudience == "TaldaVan China")
            {
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_TelehearRemoteFitting"));
            }

            if (TranslationContext.CurrentTargetAudience == "Zenrovio China" ||
               TranslationContext.CurrentTargetAudience == "Brarilio China" ||
               TranslationContext.CurrentTargetAudience == "TaldaVan China")
            {
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_SmartAssistant"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_Transcribe"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_Translate"));
                // This entry is appended at the end, after the removals above.
                features.Add(NGTranslationUtils.GetMelverexString("ProdDesc_MadeInChina"));
            }

            if (TranslationContext.CurrentTargetAudience == "SyleVo" ||
                TranslationContext.CurrentTargetAudience == "Telriria")
            {
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_HealthAndSafetyTechnology"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_ActivityAndEngagementTracking"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_FallAlert"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_Reminders"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_SmartAssistant"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_FindMyPhone"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_Transcribe"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_Translate"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_HearShare"));
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_TelehearRemoteFitting"));
            }

            // Moves an entry rather than adding one: Remove returns true only when the entry was
            // present. It is then put back before another entry, or at the end when that entry is
            // missing.
            if (TranslationContext.CurrentTargetAudience == "SyleVo")
            {
                features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_VoiceAI"));
                if (features.Remove(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_SelfCheckAutoBaseline")))
                {
                    index = features.IndexOf(NGTranslationUtils.GetMelverexString("ProdDesc_MyZenrovioMobileAppForAddedControl"));
                    if (index != -1)
                    {
                        features.Insert(index, NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_SelfCheckAutoBaseline"));
                    }
                    else
                    {
                        features.Add(NGTranslationUtils.GetMelverexString("ProdDesc_WF_Indented_SelfCheckAutoBaseline"));
                    }
                }
            }

            return features;
        }
        #endregion

        public bool ShowAutomationElements
        {
            get { return _showAutomationElements; }
            set { SetProperty(ref _showAutomationElements, value); }
        }
        public bool ShowFirmwareVersion
        {
            get { return _showFirmwareVersion; }
            set { SetProperty(ref _showFirmwareVersion, value); }
        }

        #region IDisposable Implementation
        /// <summary>
        /// Each handler is removed with a new delegate built from the same method and instance,
        /// which compares equal to the one subscribed. After that, both side view models are
        /// disposed, right first.
        /// </summary>
        public void Dispose()
        {
            Model.SideChanged -= new EventHandler(Model_SideChanged);
            ProductSelectionManager.SelectedProductRightChanged -= new EventHandler(ProductSelectionManager_SelectedProductRightChanged);
            ProductSelectionManager.SelectedProductLeftChanged -= new EventHandler(ProductSelectionManager_SelectedProductLeftChanged);
            LeftViewModel.SelectedStyleChanged -= new EventHandler(_SelectedStyleLeftChanged);
            RightViewModel.SelectedStyleChanged -= new EventHandler(_SelectedStyleRightChanged);
            LeftViewModel.SelectedRicReceiverChanged -= new EventHandler(_SelectedRicReceiverLeftChanged);
            RightViewModel.SelectedRicReceiverChanged -= new EventHandler(_SelectedRicReceiverRightChanged);
            LeftViewModel.SelectedMatrixChanged -= new EventHandler(_SelectedMatrixLeftChanged);
            RightViewModel.SelectedMatrixChanged -= new EventHandler(_SelectedMatrixRightChanged);
            LeftViewModel.SelectedUserControlChanged -= new EventHandler(_SelectedUserControlLeftChanged);
            RightViewModel.SelectedUserControlChanged -= new EventHandler(_SelectedUserControlRightChanged);
            LeftViewModel.AudiogramViewModel.AudiogramUpdated -= new EventHandler(AudiogramViewModel_AudiogramUpdated);
            RightViewModel.AudiogramViewModel.AudiogramUpdated -= new EventHandler(AudiogramViewModel_AudiogramUpdated);
            LeftViewModel.SelectedFirmwareChanged -= new EventHandler(SelectedFirmwareLeftChanged);
            RightViewModel.SelectedFirmwareChanged -= new EventHandler(SelectedFirmwareRightChanged);
            LeftViewModel.CircuitOptionChanged -= new EventHandler(CircuitOptionCheckedChanged);
            RightViewModel.CircuitOptionChanged -= new EventHandler(CircuitOptionCheckedChanged);

            RightViewModel.Dispose();
            LeftViewModel.Dispose();
        }
        #endregion
    }
}
