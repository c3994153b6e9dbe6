/*
 * Works out recommended acoustic options for one ear from that ear's audiogram, the patient's age
 * group and the device's shell code, and can push them into the acoustic-options selection
 * service. Recommendations are computed lazily: the first read of any public recommendation
 * property runs SetRecommendations. Later recomputations are driven by events: audiogram and
 * age-group changes from patient information, and earpiece, connector and receiver-matrix changes
 * from the selection service once the first full run has hooked them. Each recommendation setter
 * raises RecommendationChanged, but only after that first full run.
 * SetAcousticOptionsToRecommendations is the separate step that writes the results back into the
 * selection service.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.AcousticOptionsRecommendations.Implementation
{
    public class AcousticOptionRecommendationService : IAcousticOptionRecommendationService, IFittingService, IDisposable
    {
        /// <summary>
        /// Recommendations are not computed here. The first getter call triggers that, so
        /// construction never throws for an unsupported shell code.
        /// </summary>
        public AcousticOptionRecommendationService(IPatientInformationFeature patientInformationFeature,
                                                   IHearingAidConfiguration hearingAidConfiguration,
                                                   IFittingConfigurationFeature fittingConfigurationFeature,
                                                   IAcousticOptionsFeature acousticOptionsFeature,
                                                   IAcousticOptionsSelectionService acousticOptionsSelectionService,
                                                   bool contextIsSimulated)
        {
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));

            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));

            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));

            _acousticOptionsFeature = acousticOptionsFeature.ThrowIfNull(nameof(acousticOptionsFeature));

            _acousticOptionsSelectionService = acousticOptionsSelectionService.ThrowIfNull(nameof(acousticOptionsSelectionService));

            // These two subscriptions are the ones Dispose removes, so any handler added here
            // needs a matching removal there.
            _patientInformationFeature.AudiogramChanged += PatientInformationFeature_AudiogramChanged;
            _patientInformationFeature.PatientAgeGroupChanged += PatientInformationFeature_PatientAgeGroupChanged;

            _contextIsSimulated = contextIsSimulated;
        }

        /// <summary>
        /// An age-group change affects every side, so it always recomputes, unlike the audiogram
        /// handler below.
        /// </summary>
        void PatientInformationFeature_PatientAgeGroupChanged(object sender, EventArgs e)
        {
            SetRecommendations();
        }

        /// <summary>
        /// Shared handler for selection-service changes. It is attached only once, on the first
        /// full run of SetRecommendations.
        /// </summary>
        void InputsHaveChanged(object sender, EventArgs e)
        {
            SetRecommendations();
        }

        void PatientInformationFeature_AudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            // Audiograms are kept per side, and a change to the other ear's audiogram must not
            // disturb this ear's recommendations.
            if (e.Side == ThisSide)
            {
                SetRecommendations();
            }
        }

        /// <summary>
        /// Re-read on every use, so it follows the fitting configuration's current side position.
        /// </summary>
        Side ThisSide => _fittingConfigurationFeature.Side.Position.AsEnum();

        private IAudiogram ThisSidesAudiogram => _patientInformationFeature.GetAudiogramForSide(ThisSide);

        private PatientAgeGroup PatientAgeGroup => _patientInformationFeature.PatientAgeGroup;

        private ShellCode ThisSidesShellCode => _hearingAidConfiguration.ShellCode;

        /// <summary>
        /// Recomputes every recommendation for this ear. It first decides whether recommendations
        /// should be shown, clears everything when there are no thresholds, then branches on shell
        /// code. On the first successful run it also hooks the selection-service change events.
        /// </summary>
        private void SetRecommendations()
        {
            // Recommendations should be shown only when the thresholds include a 250 key. For
            // example, thresholds keyed 500 and 1000 give false, and a missing audiogram gives
            // false through the ?? fallback.
            RecommendationsShouldBeShownToUser = ThisSidesAudiogram?.AirConductionThresholds?.ContainsKey(250) ?? false;

            // Returning here leaves _haveRecommendationsBeenSet false. As a result, each later
            // getter call retries the whole computation, and the clearing setters below raise no
            // event.
            if (ThisSidesAudiogram?.AirConductionThresholds == null)
            {
                RecommendedEarPiece = null;
                RecommendedBteConnector = null;
                RecommendedEarBud = null;
                RecommendedMatrix = null;
                RecommendedModelingVent = null;
                RecommendedRicReceiverType = null;
                RecommendedTubeSize = null;
                return;
            }

            // Each branch sets only its own subset of recommendations; the others keep whatever
            // values they already held.
            switch (ThisSidesShellCode)
            {
                case ShellCode.BTE_CUSTOM:
                case ShellCode.BTE_PediatricDome:
                case ShellCode.BTE_PREMOLD:
                    SetRecommendationsForCustomShell();
                    break;
                case ShellCode.BTE_CUSTOM_RIC_3:
                    SetRecommendationsForStandardCustomShell();
                    break;
                case ShellCode.BTE_Standard:
                case ShellCode.BTE_MINIREIC3:
                    SetRecommendationsForStandardShell();
                    break;
                case ShellCode.BTE_RIC:
                    SetRecommendationsForRic();
                    break;
                case ShellCode.Unknown:
                default:
                    // Because getters compute lazily, reading any recommendation property can
                    // throw this for an unknown or unlisted shell code.
                    throw new NotImplementedException("Acoustic Options Recommendations have not yet been implemented for this style of shell: " + ThisSidesShellCode);
            }

            // The flag prevents duplicate subscriptions on later runs. The null-valued
            // notification then tells listeners the whole set is ready, since setters during this
            // first run stayed silent.
            if (!_haveRecommendationsBeenSet)
            {
                if (_acousticOptionsSelectionService.Earpiece != null)
                {
                    _acousticOptionsSelectionService.Earpiece.PositionChanged += InputsHaveChanged;
                }

                if (_acousticOptionsSelectionService.BteConnector != null)
                {
                    _acousticOptionsSelectionService.BteConnector.PositionChanged += InputsHaveChanged;
                }

                _acousticOptionsSelectionService.RicReceiverMatrixListChanged += InputsHaveChanged;
                _haveRecommendationsBeenSet = true;
                NotifyPotentialRecommendationListeners(null);
            }
        }

        public ModelingVent ModelingVentFromMda => _acousticOptionsFeature.ModelingVent.Position;

        /// <summary>
        /// Simulated fittings derive the vent from the audiogram; otherwise the vent position
        /// already held by the acoustic-options feature is used.
        /// </summary>
        private void SetRecommendationsForCustomShell()
        {
            RecommendedModelingVent = _contextIsSimulated ? ModelingVent.GetDefaultVent(ThisSidesAudiogram) : ModelingVentFromMda;
        }

        private void SetRecommendationsForStandardShell()
        {
            BteConnector defaultBteConnector = BteConnector.GetDefaultConnectorTypeUsingAudiogramAndPatientAgeGroup(this.ThisSidesAudiogram, this.PatientAgeGroup);

            // The pediatric earhook counts as available only if the connector's position map
            // contains it and that item is enabled.
            bool pediatricEarhookAvailable = _acousticOptionsSelectionService.BteConnector.PositionMap.TryGetPositionItem(BteConnector.PediatricEarhook,
                                                                                                                         out var pediatricEarhookPositionItem) && pediatricEarhookPositionItem.Enabled;

            if (defaultBteConnector == BteConnector.PediatricEarhook && !pediatricEarhookAvailable)
            {
                // Fall back to the adult earhook when the pediatric earhook is not available.
                RecommendedBteConnector = BteConnector.AdultEarhook;
            }
            else
            {
                RecommendedBteConnector = defaultBteConnector;
            }

            // The earpiece follows the connector currently selected in the selection service, not
            // the connector just recommended above.
            RecommendedEarPiece = Earpiece.GetDefaultEarpieceGivenConnectorType(_acousticOptionsSelectionService.BteConnector.Position);

            var defaultTubeSize = TubeSize.GetDefaultTubeSizeGivenConnectorType(_acousticOptionsSelectionService.BteConnector.Position);

            // A tube size is recommended only when it matches the adult earhook's default.
            // Otherwise it is null, and SetAcousticOptionsToRecommendations then leaves the tube
            // size as it is.
            if (defaultTubeSize == TubeSize.GetDefaultTubeSizeGivenConnectorType(BteConnector.AdultEarhook))
            {
                RecommendedTubeSize = defaultTubeSize;
            }
            else
            {
                RecommendedTubeSize = null;
            }

            SetRecommendedEarbudOrVent();
        }


        private void SetRecommendationsForRic()
        {
            int rankIndex;
            bool resistiveIdCertain;
            RicReceiverType rankReceiverType;

            // The filled spectrum feeds the matrix ranking below. The receiver-type choice still
            // uses the raw audiogram.
            var audiogramSpectrumFilled = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(
                this.ThisSidesAudiogram.AirConductionThresholds);

            var recommendedReceiverType = RicReceiverType.GetDefaultRicReceiverTypeFromAudiogram(this.ThisSidesAudiogram);
            
            if (recommendedReceiverType == RicReceiverType.Stock)
            {
                // A Stock recommendation is upgraded to StockWithMic only when the feature's
                // receiver-type map contains that position and it is enabled. A null feature or
                // receiver type yields false through the ?? fallback.
                if ((_acousticOptionsFeature?.RicReceiverType?.PositionMap.ContainsPosition(RicReceiverType.StockWithMic) ?? false) && 
                    _acousticOptionsFeature.RicReceiverType.PositionMap[RicReceiverType.StockWithMic].Enabled)
                {
                    
                    RecommendedRicReceiverType = RicReceiverType.StockWithMic;
                }
                else
                {
                    RecommendedRicReceiverType = recommendedReceiverType;
                }
            }
            else
            {
                RecommendedRicReceiverType = recommendedReceiverType;
            }

            // One Matrix is built per entry of the selection service's receiver matrix list,
            // keeping the same order, so a rank index maps directly onto it.
            var matrixList = _acousticOptionsSelectionService.RicReceiverMatrixList.SelectToList(r => new Matrix(r));

            // Rank reports its choice through rankIndex, which is used directly as an index into
            // matrixList, so it must lie within that list.
            MatrixRank.Rank(audiogramSpectrumFilled, matrixList, _hearingAidConfiguration.Style, 
                out rankIndex, out resistiveIdCertain,out rankReceiverType);
            
            RecommendedMatrix = matrixList[rankIndex];
            // The earpiece follows the receiver type currently selected, not
            // RecommendedRicReceiverType.
            RecommendedEarPiece = Earpiece.GetDefaultEarpieceGivenRICReceiverType(_acousticOptionsSelectionService.RicReceiverTypeSelected, this.ThisSidesAudiogram);
            SetRecommendedEarbudOrVent();
        }

        private void SetRecommendationsForStandardCustomShell()
        {
            RecommendedEarBud = Earbud.GetDefaultEarbudFromAudiogram(ThisSidesAudiogram, _acousticOptionsSelectionService.RicReceiverTypeSelected);
        }
        /// <summary>
        /// An earbud is recommended only when the selected earpiece is an earbud. Any other
        /// earpiece, or a null earpiece, gets a default vent instead.
        /// </summary>
        private void SetRecommendedEarbudOrVent()
        {
            if (_acousticOptionsSelectionService.Earpiece?.Position == Earpiece.Earbud)
            {
                RecommendedEarBud = Earbud.GetDefaultEarbudFromAudiogram(ThisSidesAudiogram, _acousticOptionsSelectionService.RicReceiverTypeSelected);
            }
            else
            {
                RecommendedModelingVent = ModelingVent.GetDefaultVent(ThisSidesAudiogram);
            }
        }

        /// <summary>
        /// This should be called when the AO screen is initialized and only under specific circumstances.
        /// - The EarPiece Selection Value has been changed (Yeah this is what happens on launch).
        /// - Resistive ID switches from an Unknown or Wrong Receiver to the right receiver choice. 
        /// </summary>
        /// <param name="resistiveIdReceiverCurrentlyAttached"></param>
        public void SetAcousticOptionsToRecommendations(bool resistiveIdReceiverCurrentlyAttached = false, bool forceRicReceiverTypeSelection = false)
        {
            // Uses a non-short-circuit | so both operands are evaluated. Reading
            // RecommendationsShouldBeShownToUser also forces recommendations to be computed if
            // they have not been yet.
            if (!_contextIsSimulated && // This logic should only be performed outside of simulated mode.
                !resistiveIdReceiverCurrentlyAttached &&           // This logic should not be performed once a receiver has been inserted in a hardware connected environment.
                (RecommendationsShouldBeShownToUser | forceRicReceiverTypeSelection)  &&    // This logic should only be performed at the first entrance to the screen.
                _acousticOptionsSelectionService.RicReceiverTypeSelected != null &&        // There should be a RicReceiverTypeSelected.
                RecommendedRicReceiverType != null)                                        // The recommended RicReceiverType needs to be valid.
            {
                // This deliberately occurs before the Earpiece and BteConnector logic because
                // Setting the RicReceiverType automatically sets the default vent if it's enabled.
                _acousticOptionsSelectionService.RicReceiverTypeSelected = RecommendedRicReceiverType;
            }

            // Each option is written only when the selection service exposes it and a
            // recommendation exists, so a null recommendation leaves the current choice untouched.
            if (_acousticOptionsSelectionService.BteConnector != null && RecommendedBteConnector != null)
            {
                _acousticOptionsSelectionService.BteConnector.Position = RecommendedBteConnector;
            }

            if (_acousticOptionsSelectionService.TubeSize != null && RecommendedTubeSize != null)
            {
                _acousticOptionsSelectionService.TubeSize.Position = RecommendedTubeSize;
            }

            // Earpiece is written after connector and tube size. If writing a position raises
            // PositionChanged, the handler attached in SetRecommendations recomputes the
            // recommendations read by the later steps.
            if (_acousticOptionsSelectionService.Earpiece != null && RecommendedEarPiece != null)
            {
                _acousticOptionsSelectionService.Earpiece.Position = RecommendedEarPiece;
            }

            // Earbud and vent also require the option to be enabled, so a disabled control keeps
            // its current position.
            if (_acousticOptionsSelectionService.Earbud != null && RecommendedEarBud != null && _acousticOptionsSelectionService.Earbud.Enabled)
            {
                _acousticOptionsSelectionService.Earbud.Position = RecommendedEarBud;
            }

            if (_acousticOptionsSelectionService.ModelingVent != null && RecommendedModelingVent != null && _acousticOptionsSelectionService.ModelingVent.Enabled)
            {
                _acousticOptionsSelectionService.ModelingVent.Position = RecommendedModelingVent;
            }
        }

        /// <summary>
        /// Raised with the changed value, or with null after the first full computation. It is
        /// never raised before that point.
        /// </summary>
        public event EventHandler<RecommendationChangedEventArgs> RecommendationChanged;
        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly IAcousticOptionsSelectionService _acousticOptionsSelectionService;
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        private readonly bool _contextIsSimulated;
        /// <summary>
        /// Set once the first run with an audiogram finishes. It controls both the one-time event
        /// hookup and whether setters notify.
        /// </summary>
        private bool _haveRecommendationsBeenSet;
        private bool _recommendationsShouldBeShownToUser;
        private BteConnector _recommendedBteConnector;
        private Earbud _recommendedEarBud;
        private Earpiece _recommendedEarPiece;
        private Matrix _recommendedMatrix;
        private ModelingVent _recommendedModelingVent;
        private RicReceiverType _recommendedRicReceiverType;
        private TubeSize _recommendedTubeSize;

        /// <summary>
        /// Every public getter calls this, so the first read may run the whole computation and its
        /// shell-code switch.
        /// </summary>
        private void EnsureRecommendationsAreInitialized()
        {
            if (!_haveRecommendationsBeenSet)
            {
                SetRecommendations();
            }
        }

        void NotifyPotentialRecommendationListeners(object value)
        {
            // This suppresses the burst of per-value events during the first computation, which is
            // announced once with null instead.
            if (_haveRecommendationsBeenSet)
            {
                RecommendationChanged?.Invoke(this, new RecommendationChangedEventArgs(value));
            }
        }
        /// <summary>
        /// Like every recommendation getter below, this one initializes lazily; the private setters
        /// are used only by the computation methods.
        /// </summary>
        public bool RecommendationsShouldBeShownToUser
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendationsShouldBeShownToUser;
            }

            private set
            {
                _recommendationsShouldBeShownToUser = value;
            }
        }

        public BteConnector RecommendedBteConnector
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedBteConnector;
            }
            // Also notifies on null, as when recommendations are cleared for a missing audiogram
            // after the first run.
            private set
            {
                _recommendedBteConnector = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public Earbud RecommendedEarBud
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedEarBud;
            }
            private set
            {
                _recommendedEarBud = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public Earpiece RecommendedEarPiece
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedEarPiece;
            }
            private set
            {
                _recommendedEarPiece = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public Matrix RecommendedMatrix
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedMatrix;
            }
            private set
            {
                _recommendedMatrix = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public ModelingVent RecommendedModelingVent
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedModelingVent;
            }
            private set
            {
                _recommendedModelingVent = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public RicReceiverType RecommendedRicReceiverType
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedRicReceiverType;
            }
            private set
            {
                _recommendedRicReceiverType = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public TubeSize RecommendedTubeSize
        {
            get
            {
                EnsureRecommendationsAreInitialized();
                return _recommendedTubeSize;
            }
            private set
            {
                _recommendedTubeSize = value;
                NotifyPotentialRecommendationListeners(value);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the two patient-information handlers attached in the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_patientInformationFeature != null)
                {
                    _patientInformationFeature.AudiogramChanged -= PatientInformationFeature_AudiogramChanged;
                    _patientInformationFeature.PatientAgeGroupChanged -= PatientInformationFeature_PatientAgeGroupChanged;
                }
            }
        }
    }
}
