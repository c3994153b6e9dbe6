using PRINOZO.FCP.Protocols;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using Newtonsoft.Json;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.FittingAdjustments.NGFittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Shared.Framework.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// Accessibility Level: Public, Business Logic
namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Manager that provides higher level (and public) interfaces for manipulating acoustic option adjustments.
    /// </summary>
    public class AcousticOptionsSideManager : IMeasuredAcousticOptionsDetailsProvider
    {
        #region Private member variables
        /* Models */
        private IAcousticOptionsSelectionService _acousticOptionsSelectionService;
        private IMeasuredRealEarDataFeature _measuredRealEarDataFeature;
        private IAcousticModelOptimizationSubFeature _amoSubFeature;
        private IFittingInstrument _fittingInstrument;

        /* Events */
        private WeakMulticastDelegate<EventHandler<AcousticOptionChangedArgs>> _selectedAcousticOptionChanged;
        private WeakMulticastDelegate<EventHandler> _instrumentBound;

        /* measured real ear data tracking */
        private Earbud? _measuredOnEarbud;
        private ModelingVent? _measuredOnVent;

        #endregion Private member variables

        #region Public properties

        public EarPieceAdjustment EarPieceAdjustment { get; private set; }

        public EarBudAdjustment EarBudAdjustment { get; private set; }

        public VentSizeAdjustment VentSizeAdjustment { get; private set; }

        public IAdjustment<TubeSize> TubeSizeAdjustment { get; private set; }

        public IAdjustment<BteConnector> BTEConnectorAdjustment { get; private set; }

        #endregion Public properties

        #region Public methods

        internal void BindToInstrument(IFittingInstrument fittingInstrument)
        {

            // Detaches handlers from the previously bound instrument before switching, so a rebind
            // never leaves old services raising events into this manager.
            if (_fittingInstrument != null)
            {
                UnBindFeatureEvents();
                _fittingInstrument = null;
            }

            if (fittingInstrument?.VirtualHearingAid != null)
            {
                _fittingInstrument = fittingInstrument;
                var service = _fittingInstrument.VirtualHearingAid.GetComponent<IAcousticOptionsSelectionService>();

                // there are instances in which this is null, i.e. special xml debug mode where product does not have acoustic options. 
                if (service == null) return;    

                _acousticOptionsSelectionService = service;
                _measuredRealEarDataFeature = _fittingInstrument.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
                _amoSubFeature = _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature;

                BindFeatureEvents();
            }

            // Runs even when the instrument or its virtual hearing aid is null, so the update
            // manager is always replaced and listeners are told about every bind attempt.
            AcousticModelUpdateManager = new AcousticModelUpdateDataManager(fittingInstrument);
            // Raised last so that InstrumentBound listeners see the adjustments and services
            // already set up for the new instrument.
            _instrumentBound?.Invoke(this, EventArgs.Empty);
        }

        // Accessibility Level: Internal, Business Logic
        private void BindFeatureEvents()
        {
            // Each adjustment wrapper is created only when the service exposes that option; for an
            // absent option the property keeps its previous value, which can be null.
            var ventSelectionAdjustment = _acousticOptionsSelectionService.ModelingVent;
            if (ventSelectionAdjustment != null)
            {
                ventSelectionAdjustment.PositionChanged += ModelingVent_PositionChanged;
                VentSizeAdjustment = new VentSizeAdjustment(ventSelectionAdjustment);
            }

            var earpieceSelectionAdjustment = _acousticOptionsSelectionService.Earpiece;
            if (earpieceSelectionAdjustment != null)
            {
                earpieceSelectionAdjustment.PositionChanged += Earpiece_PositionChanged;
                EarPieceAdjustment = new EarPieceAdjustment(earpieceSelectionAdjustment);
            }

            var earBudSelectionAdjustment = _acousticOptionsSelectionService.Earbud;
            if (earBudSelectionAdjustment != null)
            {
                earBudSelectionAdjustment.PositionChanged += Earbud_PositionChanged;
                EarBudAdjustment = new EarBudAdjustment(earBudSelectionAdjustment);
            }

            // The tube size is bound only together with the BTE connector, so a product with a
            // connector is expected to also expose a tube size adjustment.
            BTEConnectorAdjustment = _acousticOptionsSelectionService.BteConnector;
            if (BTEConnectorAdjustment != null)
            {
                BTEConnectorAdjustment.PositionChanged += BteConnector_PositionChanged;
                TubeSizeAdjustment = _acousticOptionsSelectionService.TubeSize;
                TubeSizeAdjustment.PositionChanged += TubeSize_PositionChanged;
            }

            // Receiver events are subscribed only for a RIC shell code, while the unbind path
            // checks ReceiverChangeSideManager.IsARic instead; both conditions need to agree for
            // the instrument, or a handler is left attached or removed without having been added.
            if (_fittingInstrument.VirtualHearingAid?.HearingAidConfiguration.ShellCode == ShellCode.Ric)
            {
                _fittingInstrument.ReceiverChangeSideManager.ReceiverTypeChanged += ReceiverChangeSideManager_ReceiverTypeChanged;
                _fittingInstrument.ReceiverChangeSideManager.PendingReceiverChanged += ReceiverChangeSideManager_PendingReceiverChanged;
            }

            // Measurement tracking needs both the measured real ear data feature and its
            // optimization sub feature; without either, the tracked earbud and vent stay as they
            // were.
            if (_measuredRealEarDataFeature != null && _amoSubFeature != null)
            {
                // Initializes tracking before subscribing so the measured state reflects the
                // instrument as bound, not only the next model change.
                ResetMeasurementTracking();
                _measuredRealEarDataFeature.ModelChanged += MeasuredRealEarDataFeature_ModelChanged;
                _amoSubFeature.MeasuredRealEarDataCleared += AmoSubFeature_MeasuredRealEarDataCleared;
            }
        }

        // Accessibility Level: Internal, Business Logic
        private void UnBindFeatureEvents()
        {
            if (_acousticOptionsSelectionService.ModelingVent != null)
            {
                _acousticOptionsSelectionService.ModelingVent.PositionChanged -= ModelingVent_PositionChanged;
                // The wrappers are disposed after unsubscribing so no change event reaches an
                // adjustment that is being torn down.
                VentSizeAdjustment.Dispose();
            }

            if (_acousticOptionsSelectionService.Earpiece != null)
            {
                _acousticOptionsSelectionService.Earpiece.PositionChanged -= Earpiece_PositionChanged;
                EarPieceAdjustment.Dispose();
            }

            if (_acousticOptionsSelectionService.Earbud != null)
            {
                _acousticOptionsSelectionService.Earbud.PositionChanged -= Earbud_PositionChanged;
                EarBudAdjustment.Dispose();
            }

            if (BTEConnectorAdjustment != null)
            {
                BTEConnectorAdjustment.PositionChanged -= BteConnector_PositionChanged;
                TubeSizeAdjustment.PositionChanged -= TubeSize_PositionChanged;
            }

            if (_fittingInstrument.ReceiverChangeSideManager.IsARic)
            {
                _fittingInstrument.ReceiverChangeSideManager.ReceiverTypeChanged -= ReceiverChangeSideManager_ReceiverTypeChanged;
                _fittingInstrument.ReceiverChangeSideManager.PendingReceiverChanged -= ReceiverChangeSideManager_PendingReceiverChanged;
            }

            if (_measuredRealEarDataFeature != null && _amoSubFeature != null)
            {
                _measuredRealEarDataFeature.ModelChanged -= MeasuredRealEarDataFeature_ModelChanged;
                _amoSubFeature.MeasuredRealEarDataCleared -= AmoSubFeature_MeasuredRealEarDataCleared;
            }
        }

        #region Remote and Info button properties
        /// <summary>
        /// Gets the current selected vent.
        /// </summary>
        public ModelingVent? SelectedVent => _acousticOptionsSelectionService.ModelingVent?.Position;

        /// <summary>
        /// Gets all of the available vents. This list will update based on the styles settings
        /// </summary>
        public IReadOnlyList<ModelingVent> AvailableVents => _acousticOptionsSelectionService.ModelingVent.PositionMap.GetEnabledPositions().ToList();

        /// <summary>
        /// Gets the current earpiece.
        /// </summary>
        public Earpiece? SelectedEarpiece => _acousticOptionsSelectionService.Earpiece?.Position;

        /// <summary>
        /// Gets all of the available earpieces. This list will update based on the styles settings
        /// </summary>
        public IReadOnlyList<Earpiece?> AvailableEarpieces => _acousticOptionsSelectionService.Earpiece.PositionMap.GetEnabledPositions().ToList();

        /// <summary>
        /// Gets the current earbud.
        /// </summary>
        public Earbud? SelectedEarbud => _acousticOptionsSelectionService.Earbud?.Position;

        /// <summary>
        /// Gets all of the available earbuds. This list will update based on the styles settings
        /// </summary>
        public IReadOnlyList<Earbud?> AvailableEarbuds => _acousticOptionsSelectionService.Earbud.PositionMap.GetEnabledPositions().ToList();

        /// <summary>
        /// Gets the current BTE tube bend.
        /// </summary>
        public BteConnector? SelectedBTEConnector => _acousticOptionsSelectionService.BteConnector?.Position;

        /// <summary>
        /// Gets all of the available BTE connectors. This list will update based on the styles settings
        /// </summary>
        public IReadOnlyList<BteConnector?> AvailableBTEConnectors => _acousticOptionsSelectionService.BteConnector.PositionMap.GetEnabledPositions().ToList();

        /// <summary>
        /// Gets the current tube size.
        /// </summary>
        public TubeSize? SelectedTubeSize => _acousticOptionsSelectionService.TubeSize?.Position;

        /// <summary>
        /// Gets all of the available tube sizes. This list will update based on the styles settings
        /// </summary>
        public IReadOnlyList<TubeSize?> AvailableTubeSizes => _acousticOptionsSelectionService.TubeSize.PositionMap.GetEnabledPositions().ToList();

        #endregion Remote and Info button properties

        #region Ri/Ric properties

        /// <summary>
        /// Get's the current Receiver Type. 
        /// </summary>
        public RicReceiverType SelectedReceiverType => _acousticOptionsSelectionService.RicReceiverTypeSelected;

        /// <summary>
        /// Get's the list of possible Receiver Type values for this receiver type
        /// </summary>
        public IReadOnlyList<RicReceiverType> AvailableReceiverTypes => _acousticOptionsSelectionService.RicReceiverTypeList;

        /// <summary>
        /// Get's the current matrix value for the MMA matrixed connectors
        /// </summary>
        public string SelectedMatrix => _acousticOptionsSelectionService.RicReceiverMatrixSelected;

        /// <summary>
        /// Get's the list of possible Matrix values for this receiver type
        /// </summary>
        public IReadOnlyList<string> AvailableMatrices => _acousticOptionsSelectionService.RicReceiverMatrixList;
        #endregion

        #endregion public properties

        #region Earpiece Variables and Properties

        /// <summary>
        /// Returns the kind of earpiece which currently has a valid position
        /// </summary>
        public EarpieceKind CurrentEarpieceKind
        {
            get
            {
                if (_acousticOptionsSelectionService.Earpiece != null)
                {
                    // When an earpiece adjustment exists it alone decides the kind: any earpiece
                    // other than Earbud counts as a vent, even if an earbud adjustment also
                    // exists.
                    if (SelectedEarpiece != Earpiece.Earbud)
                    {
                        return EarpieceKind.Vent;
                    }
                    else
                    {
                        return EarpieceKind.Earbud;
                    }
                }

                if (_acousticOptionsSelectionService.Earbud != null)
                {
                    return EarpieceKind.Earbud;
                }

                if (_acousticOptionsSelectionService.ModelingVent != null)
                {
                    return EarpieceKind.Vent;
                }

                // Reached only when the service provides no earpiece, earbud or vent adjustment;
                // every caller of CurrentEarpieceKind inherits this exception.
                throw new ArgumentOutOfRangeException(
                    "CurrentEarpieceKind",
                    "Acoustic Options Service Provider should be providing and earpiece, earbud, or vent adjustment");
            }
        }


        /// <summary>
        /// Indicates whether or not the current earpiece position represents an open earbud or earpiece
        /// </summary>
        public bool IsOpenEar
        {
            get
            {
                switch (CurrentEarpieceKind)
                {
                    case EarpieceKind.Earbud:
                        // For earbuds, both Open and Sleeve count as an open ear; for every other
                        // kind, only the Open vent does.
                        return SelectedEarbud == Earbud.Open ||
                               SelectedEarbud == Earbud.Sleeve;
                    default:
                        return SelectedVent == ModelingVent.Open;
                }
            }
        }
        #endregion

        #region AcousticModelUpdate

        public AcousticModelUpdateDataManager AcousticModelUpdateManager { get; private set; }

        #endregion AcousticModelUpdate

        #region Events

        /// <summary>
        /// Event that notifies anyone that's listening that the selected earo or vent has changed.
        /// </summary>
        [WeakEvent("_selectedAcousticOptionChanged")]
        public event EventHandler<AcousticOptionChangedArgs> SelectedAcousticOptionChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler<AcousticOptionChangedArgs>>.Add(ref _selectedAcousticOptionChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler<AcousticOptionChangedArgs>>.Remove(ref _selectedAcousticOptionChanged, value);
            }
        }

        /// <summary>
        /// Event that notifies anyone that's listening that the fitting instrument has been bound to.
        /// </summary>
        [WeakEvent("_instrumentBound")]
        public event EventHandler InstrumentBound
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _instrumentBound, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _instrumentBound, value);
            }
        }

        public event EventHandler MeasuredAcousticOptionApplied;


        #endregion Events

        #region Event handlers

        private void Earpiece_PositionChanged(object sender, PositionChangedEventArgs<Earpiece> e)
        {
            UpdateModelAndTargets();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.Earpiece));
        }

        private void Earbud_PositionChanged(object sender, PositionChangedEventArgs<Earbud> e)
        {
            UpdateModelAndTargets();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.Earbud));
        }

        private void TubeSize_PositionChanged(object sender, PositionChangedEventArgs<TubeSize> e)
        {
            UpdateModelAndTargets();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.TubeSize));
        }

        private void BteConnector_PositionChanged(object sender, PositionChangedEventArgs<BteConnector> e)
        {
            UpdateModelAndTargets();
            // A connector change can alter which earpieces apply, so the earpiece positions are
            // refreshed after the model update and before listeners are notified.
            EarPieceAdjustment.UpdatePositionsBasedOnOriginalAdjustment();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.Connector));
        }

        private void ModelingVent_PositionChanged(object sender, PositionChangedEventArgs<ModelingVent> e)
        {
            UpdateModelAndTargets();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.Vent));
        }

        /// <summary>
        /// Catches the receiver type changed event and fires the acoustic options changed event.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void ReceiverChangeSideManager_ReceiverTypeChanged(object sender, EventArgs e)
        {
            // A receiver type change refreshes both earpiece and earbud positions, because either
            // may depend on the receiver.
            UpdateModelAndTargets();
            EarPieceAdjustment.UpdatePositionsBasedOnOriginalAdjustment();
            EarBudAdjustment.UpdatePositionsBasedOnOriginalAdjustment();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.ReceiverType));
        }

        /// <summary>
        /// Catches the matrix changed event and fires the acoustic options changed event. Updates Model and Target.
        /// </summary>
        private void ReceiverChangeSideManager_PendingReceiverChanged(object sender, EventArgs e)
        {
            UpdateModelAndTargets();
            _selectedAcousticOptionChanged?.Invoke(this, new AcousticOptionChangedArgs(AcousticOptionChangeType.Matrix));
        }


        #endregion Event handlers

        #region Methods
        /// <summary>
        /// Clears any existing self diagnosis data on the instrument
        /// </summary>
        public void ClearSelfDiagnosis()
        {
            _fittingInstrument.FittingDataManager.SelfDiagnosisManager.ClearResultCommandManager.Begin(_fittingInstrument.Side.ToFittingSide());
            _fittingInstrument.SelfDiagnosisSideManager.Refresh();
        }

        /// <summary>
        /// Gets the index of the current earpiece selected.
        /// </summary>
        public string GetEarpieceString()
        {
            return _acousticOptionsSelectionService.Earpiece?.GetCatLabelForCurrentPosition() ?? string.Empty;
        }

        /// <summary>
        /// Gets the index of the current earbud selected.
        /// </summary>
        public string GetEarbudString(bool includeSuffix = true)
        {
            // Without the suffix this can return null when no earbud adjustment exists; with the
            // suffix, a missing earbud reaches EarbudStringWithSuffix with a null value.
            return !includeSuffix 
                 ? _acousticOptionsSelectionService.Earbud?.GetCatLabelForCurrentPosition() 
                 : EarbudStringWithSuffix(_acousticOptionsSelectionService.Earbud?.Position);
        }

        /// <summary>
        /// Gets the index of the current vent selected.
        /// </summary>
        public string GetVentString(bool showMeasurements = true, bool includeSuffix = false)
        {
            // Without the suffix this can return null when no vent adjustment exists, unlike the
            // earpiece, connector and tube size getters, which fall back to an empty string.
            return !includeSuffix 
                 ? _acousticOptionsSelectionService.ModelingVent?.Position.GetCatString(showMeasurements) 
                 : VentStringWithSuffix(_acousticOptionsSelectionService.ModelingVent?.Position);
        }

        /// <summary>
        /// Gets the index of the current BTE connector typed selected.
        /// </summary>
        public string GetBTEConnectorString()
        {
            return _acousticOptionsSelectionService.BteConnector?.GetCatLabelForCurrentPosition() ?? string.Empty;
        }

        /// <summary>
        /// Gets the index of the current tube size selected.
        /// </summary>
        public string GetTubeSizeString()
        {
            return _acousticOptionsSelectionService.TubeSize?.GetCatLabelForCurrentPosition() ?? string.Empty;
        }

        /// <summary>
        /// Gets the string representation of the vent or earbud position - or the measured earpiece if any of Automatic Acoustic model optimization features are active
        /// </summary>
        /// <returns>The string representation of the vent or earbud position</returns>
        public string GetEarbudOrVentOrMeasuredString()
        {
            // While any automatic acoustic optimization is active, the measured label replaces the
            // selected earbud or vent text entirely.
            if (IsAmoActive())
            {
                return UITranslator.GetString(ProFitStringKeys.PENB_F_MEASURED_AND_AUTOFIT_ADJUSTED);
            }

            switch (CurrentEarpieceKind)
            {
                case EarpieceKind.Earbud:
                    return GetEarbudString();
                case EarpieceKind.Vent:
                    return GetVentString(includeSuffix: false);
                default:
                    throw new ArgumentOutOfRangeException(
                        $"CurrentEarpieceKind",
                        $"Received an unexpected earpiece kind {CurrentEarpieceKind}");
            }

        }

        /// <summary>
        /// Returns a string for use in reports that summarizes the main inputs into the target as selected by the user
        /// </summary>
        public string GetAcousticOptionsStringForReport()
        {
            // The report text is built from the earbud or vent label without its suffix; the
            // optimization note is appended to it rather than replacing it.
            var earpiece = CurrentEarpieceKind switch
            {
                EarpieceKind.Earbud => GetEarbudString(false),
                EarpieceKind.Vent => GetVentString(false),
                _ => throw new ArgumentOutOfRangeException("CurrentEarpieceKind", $"Received an unexpected earpiece kind {CurrentEarpieceKind}"),
            };
            if (IsAmoActive())
            {
                return FormattableString.Invariant($"{earpiece} {UITranslator.GetString(ProFitStringKeys.ACOUSTIC_AND_DETECTED_DATA_ARE_USED_DURING_FITTING)}");
            }

            // Only the ThinTube connector adds the tube size: for example ThinTube gives
            // "connector size: earpiece", another connector gives "connector: earpiece", and no
            // connector gives only the earpiece.
            return SelectedBTEConnector != null ?
                SelectedBTEConnector == BteConnector.ThinTube ?
                    string.Format(CultureInfo.InvariantCulture, "{0} {1}: {2}", GetBTEConnectorString(), GetTubeSizeString(), earpiece) :
                    string.Format(CultureInfo.InvariantCulture, "{0}: {1}", GetBTEConnectorString(), earpiece)
                : earpiece;

        }

        #endregion Methods

        #region Private Helper Functions

        // Accessibility Level: Private, Business Logic
        private void UpdateModelAndTargets()
        {
            // ForceModelAndTargetsChanged will prematurely call controller to update target even though
            // there is a dropdown is not closed yet with setting Processing = true to indicate Target computation is busy.
            // Finally when get out of Dropdown closed event can not call ModelAndTargetChanged because Processing = True.
            // So the target won't update in this scenario.
            if (!_fittingInstrument.ReceiverChangeSideManager.IsARic || !_fittingInstrument.ReceiverChangeSideManager.IsReceiverChangeRequired)
            {
                _fittingInstrument.ForceModelAndTargetsChangedEvent();
            }
        }

        private string EarbudStringWithSuffix(Earbud earbud)
        {
            Earbud localEarbud = earbud;
            // Each supported earbud maps to its translated label; any other value, including one
            // added to the enum later, throws.
            return localEarbud == Earbud.Open ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_OPEN) :
                localEarbud == Earbud.Sleeve ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_SLEEVE) :
                localEarbud == Earbud.Occluded ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_OCCLUDED) :
                localEarbud == Earbud.Tulip ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_TULIP) :
                localEarbud == Earbud.Power ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_POWER) :
                localEarbud == Earbud.ActiveOpen ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_ACTIVE_OPEN) :
                localEarbud == Earbud.ActiveOccluded ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_ACTIVE_OCCLUDED) :
                localEarbud == Earbud.ActiveOccludedPlus ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_ACTIVE_OCCLUDED_PLUS) : throw new Exception("Unexpected earbud type!");
        }

        private string VentStringWithSuffix(ModelingVent vent)
        {
            ModelingVent localVent = vent;
            // Only Occluded, Small, Medium and Large have a suffix label; other vents, including
            // Open, throw here.
            return localVent == ModelingVent.Occluded ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_OCCLUDED) :
                localVent == ModelingVent.Small ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_VENT_SMALL) :
                localVent == ModelingVent.Medium ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_VENT_MEDIUM) :
                localVent == ModelingVent.Large ? UITranslator.GetString(ProFitStringKeys.PENB_F_EARPIECE_VENT_LARGE) : throw new Exception("Unexpected vent type!");
        }

        /// <summary>
        /// Gets whether any Automatic Acoustic Model optimization features are currently active
        /// </summary>
        private bool IsAmoActive()
        {
            // Each check applies only when the sub feature implements that interface version; a
            // sub feature implementing none of them is never active.
            var isMvmActive = _amoSubFeature is IAcousticModelOptimizationV1SubFeature mvmFeature &&
                              mvmFeature.IsMeasuredVentCorrectionEnabled;

            var isTalnomexStabilityActive = _amoSubFeature is IAcousticModelOptimizationV2SubFeature talnomexFeature &&
                                        talnomexFeature.IsTalnomexBasedAcousticModelingEnabled;

            var isAmoWithEarcanalMeasurementActive = _amoSubFeature is IAcousticModelOptimizationV3SubFeature amoFeature &&
                                                     amoFeature.IsAutoFitDataInUse;

            return isMvmActive || isTalnomexStabilityActive || isAmoWithEarcanalMeasurementActive;
        }

        #endregion Private Helper Functions

        #region Automatic Acoustic Modeling settings

        public void OnAutoFitAcousticModelingChanged(IAutoFitResultCache autoFitStateCache)
        {
            // The cache argument is not read; the method only tells listeners that a measured
            // acoustic option was applied.
            MeasuredAcousticOptionApplied?.Invoke(this, EventArgs.Empty);
        }

        public void SetTalnomexBasedAcousticModelingCorrectionIndex(int correctionIndex, int modelingVersionNumber)
        {
            // Has no effect, and raises no event, unless the sub feature implements the version 2
            // interface.
            if (_amoSubFeature is IAcousticModelOptimizationV2SubFeature amoFeature)
            {
                amoFeature.SetTalnomexBasedAcousticModelingCorrectionIndex(correctionIndex, modelingVersionNumber);
                MeasuredAcousticOptionApplied?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Measured vent correction management

        public void SetMeasuredVentCorrectionIndex(int ventCorrectionVectorIndex)
        {
            // Has no effect, and raises no event, unless the sub feature implements the version 1
            // interface.
            if (_amoSubFeature is IAcousticModelOptimizationV1SubFeature mvmFeature)
            {
                mvmFeature.SetVentCorrectionVectorIndex(ventCorrectionVectorIndex);
                MeasuredAcousticOptionApplied?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Measured vent correction management

        #region Measurement Tracking

        public bool IsSelectedEarbudMeasured()
        {
            var currentEarbud = _acousticOptionsSelectionService.Earbud.Position;
            // Compares the remembered measured earbud with the current one; a different earbud
            // selected after measuring gives false, and returns to true if the measured earbud is
            // selected again.
            return _measuredOnEarbud != null && _measuredOnEarbud == currentEarbud;
        }

        public bool IsSelectedVentMeasured()
        {
            var currentVent = _acousticOptionsSelectionService.ModelingVent.Position;
            // Same rule for vents: true only when measured data was active at the last reset and
            // the vent has not changed since.
            return _measuredOnVent != null && _measuredOnVent == currentVent;
        }

        private void ResetMeasurementTracking()
        {
            // Decides from the earpiece type for the current shell code (or, without an earpiece
            // adjustment, from whether an earbud adjustment exists) which measured option is
            // tracked; exactly one of the earbud and the vent can hold a remembered position, and
            // the other is always cleared.
            if (_acousticOptionsSelectionService.Earpiece?.GetEarpiece(
                    _fittingInstrument.VirtualHearingAid.HearingAidConfiguration.ShellCode) == Earpiece.Earbud
                || (_acousticOptionsSelectionService.Earpiece == null && _acousticOptionsSelectionService.Earbud != null))
            {
                _measuredOnVent = null;
                // A position is remembered only while measured data is active, so
                // IsSelectedEarbudMeasured and IsSelectedVentMeasured return false once the
                // measurement is cleared or inactive.
                if (_amoSubFeature.IsMeasuredDataActive)
                {
                    _measuredOnEarbud = _acousticOptionsSelectionService.Earbud.Position;
                }
                else
                {
                    _measuredOnEarbud = null;
                }
            }
            else
            {
                _measuredOnEarbud = null;
                if (_amoSubFeature.IsMeasuredDataActive)
                {
                    _measuredOnVent = _acousticOptionsSelectionService.ModelingVent.Position;
                }
                else
                {
                    _measuredOnVent = null;
                }
            }
        }

        #region Event handling

        private void MeasuredRealEarDataFeature_ModelChanged(object sender, PRINOZO.Common.EAModel.ModelChangedEventArgs e)
        {
            // Any model change or clearing of measured data recomputes which earbud or vent counts
            // as measured.
            ResetMeasurementTracking();
        }

        private void AmoSubFeature_MeasuredRealEarDataCleared(object sender, EventArgs e)
        {
            ResetMeasurementTracking();
        }

        #endregion Event handling

        #endregion Measurement Tracking
    }
}
