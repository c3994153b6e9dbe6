using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.VirtualFitting.Services.AcousticOptionsSelection.Implementation
{
    /// <summary>
    /// Service to facilitate acoustic options settings.
    /// This service is responsible for dealing with the acoustic options that include an on-the-fly receiver setting change.
    /// </summary>
    public class AcousticOptionsSelectionService: IAcousticOptionsSelectionService, IMatrixChangeListener
    {
        /// <summary>
        /// Id of the configuration the private feature was last told about; it differs from
        /// _hearingAidConfiguration's id only between a matrix rebuild and the matching
        /// AfterMatrixChanged call.
        /// </summary>
        private int _cachedHearingAidConfigurationId;
        private IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Underlying instrument's AO feature instance.
        /// </summary>
        private readonly IAcousticOptionsFeature _acousticOptionsFeatureThisAid;

        /// <summary>The firmware version this service is using.</summary>
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        /// <summary>The logical parameter interface this service is using.</summary>
        private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;

        // added this constructor parameter as an internal-use only testing seam for the Rx test that calls the Set between
        // a change of receiver type... all other calls to the AO service will use the default constructor parameter
        private readonly IVirtualHearingAidFactory _virtualHearingAidFactory;

        /// <summary>
        /// The product that currently serves as the Acoustic Options for ALL products.
        /// </summary>
        private IAcousticOptionsFeature _ourPrivateAcousticOptionFeature;

        /// <summary>
        /// The full list of receiver options considering ALL products - even though the view only wants the 
        /// non-modeling options for behind the ear instruments.
        /// </summary>
        private IReadOnlyList<MatrixWithReceiverTypeList> _matrixDataAllInstruments;

        /// <summary>
        /// Initialize these ASAP upon the first Get of one of the properties on this service so that we don't have
        /// circular Deserialize dependencies
        /// </summary>
        private IReadOnlyList<RicReceiverType> _ricReceiverTypeList;
        /// <summary>
        /// These four fields stay default until LoadAcousticOptionsAllInstruments runs for the
        /// Simplex12CPureFitRIC shell; for any other shell they are never filled.
        /// </summary>
        private RicReceiverType _ricReceiverTypeSelected;
        private IReadOnlyList<string> _ricReceiverMatrixList;
        private string _ricReceiverMatrixSelected;

        /// <summary>
        /// Creates an instance of the acoustic options selection service using the specified dependencies.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration used for checking the platform.</param>
        /// <param name="acousticOptionsFeatureThisAid">The feature that exists in this aid providing the acoustic options capabilities.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version.</param>
        /// <param name="logicalParameterInterfaceVersion">The logical parameter interface version.</param>
        /// <param name="virtualHearingAidFactory">Internal-use only leaky abstraction used for testing.</param>
        public AcousticOptionsSelectionService(IHearingAidConfiguration hearingAidConfiguration, IAcousticOptionsFeature acousticOptionsFeatureThisAid,
                                                FirmwareConfigurationVersion firmwareConfigurationVersion,
                                           ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
                                           IVirtualHearingAidFactory virtualHearingAidFactory=null)
        {
            _hearingAidConfiguration = hearingAidConfiguration;

            // Snapshot of the starting configuration id; it is compared with the live
            // configuration's id to tell whether a receiver change is still being applied.
            _cachedHearingAidConfigurationId = _hearingAidConfiguration.HearingAidConfigurationId;

            _acousticOptionsFeatureThisAid = acousticOptionsFeatureThisAid;

            _firmwareConfigurationVersion = firmwareConfigurationVersion;

            _logicalParameterInterfaceVersion = logicalParameterInterfaceVersion;

            _virtualHearingAidFactory = virtualHearingAidFactory;
        }


        /// <summary>
        /// Event signifying the fact that the receiver matrix list has changed.
        /// </summary>
        public event EventHandler RicReceiverMatrixListChanged;

        /// <summary>
        /// Event signifying the fact that the selected receiver matrix has changed.
        /// </summary>
        public event EventHandler RicReceiverMatrixSelectedChanged;

        /// <summary>
        /// The [NeedsDependencyAttribute] fields are not assigned in the constructor, so they must
        /// not be read there; the first read happens lazily in LoadAcousticOptionsAllInstruments or
        /// CreateMecoVha.
        /// </summary>
        [NeedsDependencyAttribute]
        private readonly IDeserializationNotifier _deserializationNotifier;

        [NeedsDependencyAttribute]
        private readonly IAcousticOptionsSelectionDataProvider _dataProvider;

        [NeedsDependencyAttribute]
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

        /// <summary>
        /// Gets the receiver type list.
        /// </summary>
        public IReadOnlyList<RicReceiverType> RicReceiverTypeList
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                return _ricReceiverTypeList;
            }
        }

        /// <summary>
        /// Gets or sets the Receiver Type.
        /// </summary>
        public RicReceiverType RicReceiverTypeSelected
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                return _ricReceiverTypeSelected;
            }

            set
            {
                LoadAcousticOptionsAllInstruments();

                // Setting the same type again is a no-op, so the matrix list is not re-filtered
                // and no configuration rebuild happens.
                if (_ricReceiverTypeSelected != value)
                {
                    _ricReceiverTypeSelected = value;

                    // this filtered receiver matrix data depends on the user-selected RIC receiver type
                    FilterMatrixList(false);

                    // Must follow FilterMatrixList, which may have moved
                    // _ricReceiverMatrixSelected to a matrix valid for the new type; rebuilding
                    // first would use a matrix that the type may not support.
                    UpdatePrivateFeatureForChangingConfiguration();

                    // This aid is updated before the private copy; its PositionChanged handler
                    // also writes the private copy, so the assignment below repeats the same
                    // value.
                    _acousticOptionsFeatureThisAid.RicReceiverType.TrySetPosition(_ricReceiverTypeSelected);

                    _ourPrivateAcousticOptionFeature.RicReceiverType.Position = _ricReceiverTypeSelected;
                }
            }
        }

        /// <summary>
        /// Gets the receiver matrix list.
        /// NOTE: This list will change whenever the selected receiver type changes;
        /// to reflect only the matrix options for the given receiver type
        /// </summary>
        public IReadOnlyList<string> RicReceiverMatrixList
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                return _ricReceiverMatrixList;
            }
        private set
            {
                _ricReceiverMatrixList = value;
                RicReceiverMatrixListChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the Receiver Matrix.
        /// </summary>
        public string RicReceiverMatrixSelected
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                return _ricReceiverMatrixSelected;
            }

            set
            {
                LoadAcousticOptionsAllInstruments();

                // RicReceiverMatrixSelectedChanged is raised only after the configuration rebuild
                // succeeds; an unknown matrix throws before the event.
                if (_ricReceiverMatrixSelected != value)
                {
                    _ricReceiverMatrixSelected = value;

                    UpdatePrivateFeatureForChangingConfiguration();

                    RicReceiverMatrixSelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Rebuilds the instrument configuration for the selected matrix and receiver type; the
        /// private feature is notified only when the resulting configuration id differs from the
        /// cached one.
        /// </summary>
        private void UpdatePrivateFeatureForChangingConfiguration()
        {
            // this will throw if not found
            var newMatrix = new Matrix(_ricReceiverMatrixSelected);
            // Matrix equality is used here, so a string that parses but is not among the candidate
            // configurations still ends in KeyNotFoundException.
            if ((_matrixDataAllInstruments.FirstOrDefault(x => x.Matrix == newMatrix)) == null)
            {
                throw new KeyNotFoundException("This Matrix cannot be found in the list:  " + _ricReceiverMatrixSelected);
            }

            // The last argument is true only for RicReceiverType.StockWithMic; every other
            // receiver type builds the configuration without that option.
            IHearingAidConfiguration alternateConfiguration =
                _hearingAidConfiguration.CreateReceiverChangeSupportedConfiguration(_instrumentConfigurationProvider,
                                                                                    newMatrix,
                                                                                    _ricReceiverTypeSelected ==
                                                                                    RicReceiverType.StockWithMic);

            // only update the underlying value + event if the matrix actually changed
            if (alternateConfiguration.HearingAidConfigurationId != _cachedHearingAidConfigurationId)
            {
                // The cache is updated before notifying, so IsReceiverChangeInProgress reads true
                // while the private feature raises its change events, and those events are not
                // copied back onto this aid.
                _cachedHearingAidConfigurationId = alternateConfiguration.HearingAidConfigurationId;

                // Notify the virtual hearing aid that it has changed (not using a property/event here due to the peculiarities of this app-specific feature)
                (_ourPrivateAcousticOptionFeature as IMatrixChangeListener).AfterMatrixChanged(alternateConfiguration, _ourPrivateAcousticOptionFeature.RicReceiverType?.Position);
            }
        }


        /// <summary>
        /// Gets the modeling vent adjustment for configuring modeling vents.
        /// </summary>
        public IAdjustment<ModelingVent> ModelingVent
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                // Only the Simplex12CPureFitRIC shell serves earbud, earpiece and modeling vent
                // from the private feature; every other shell reads this aid's own feature.
                if (_hearingAidConfiguration.ShellCode == ShellCode.Simplex12CPureFitRIC)
                {
                    return _ourPrivateAcousticOptionFeature.ModelingVent;
                }

                return _acousticOptionsFeatureThisAid.ModelingVent;
            }
        }

        /// <summary>
        /// Gets the earbud adjustment for configuring earbuds.
        /// </summary>
        public IAdjustment<Earbud> Earbud
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                if (_hearingAidConfiguration.ShellCode == ShellCode.Simplex12CPureFitRIC)
                {
                    return _ourPrivateAcousticOptionFeature.Earbud;
                }

                return _acousticOptionsFeatureThisAid.Earbud;
            }
        }

        /// <summary>
        /// Gets the BTE connector adjustment for configuring BTE connectors.
        /// </summary>
        public IAdjustment<BteConnector> BteConnector
        {
            get
            {
                LoadAcousticOptionsAllInstruments();


                return _acousticOptionsFeatureThisAid.BteConnector;
            }
        }

        /// <summary>
        /// Gets the tube size adjustment for configuring tube size.
        /// </summary>
        public IAdjustment<TubeSize> TubeSize
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                return _acousticOptionsFeatureThisAid.TubeSize;
            }
        }

        /// <summary>
        /// Gets the earpiece adjustment for configuring earpiece.
        /// </summary>
        public IAdjustment<Earpiece> Earpiece
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                if (_hearingAidConfiguration.ShellCode == ShellCode.Simplex12CPureFitRIC)
                {
                    return _ourPrivateAcousticOptionFeature.Earpiece;
                }

                return _acousticOptionsFeatureThisAid.Earpiece;
            }

        }

        /// <summary>
        /// Gets the FitDepth adjustment for configuring the fited depth.
        /// </summary>
        public IAdjustment<FitDepth> FitDepth
        {
            get
            {
                LoadAcousticOptionsAllInstruments();

                return _acousticOptionsFeatureThisAid.FitDepth;
            }
        }


        /// <summary>
        /// One-time lazy setup, run from every getter and setter. It is a no-op for other shells,
        /// and after the first run it is a no-op because the private feature already exists.
        /// </summary>
        private void LoadAcousticOptionsAllInstruments()
        {
            #region regular loading

            if (_hearingAidConfiguration.ShellCode != ShellCode.Simplex12CPureFitRIC)
            {
                // don't load the data if we are in a BTE ... this is the only option platform that will benefit
                return;
            }

            // only refresh the collection views if this setup hasn't been done once yet (they don't ever change while app active)
            if (_ourPrivateAcousticOptionFeature != null)
            {
                // already initialized
                return;
            }

            // This must come first; FilterMatrixList and the event handlers below dereference
            // _ourPrivateAcousticOptionFeature.
            CreatePrivateAcousticOptionFeatureInstance();

            // don't refresh the lists of receivers/modeling vents
            // (modeling vents displayed will still update based on the currently-selected receiver matrix)...
            // we want the product lists to include ALL options for the given instrument, regardless of the currently selected receiver type
            _matrixDataAllInstruments =
                _dataProvider.GetReceiverChangeCandidateConfigurations(_hearingAidConfiguration.HearingAidConfigurationId, false);

            // Distinct keeps each receiver type once, even when several matrices list it; order
            // follows first appearance in the candidate data.
            _ricReceiverTypeList =
                _matrixDataAllInstruments.SelectMany(m => m.ReceiverTypes).Distinct().ToList();

            _ricReceiverTypeSelected = _acousticOptionsFeatureThisAid.RicReceiverType.Position;

            // convert it into a string, and let the unit testing exercise prove that the string conversion is indeed reversible
            _ricReceiverMatrixSelected = _hearingAidConfiguration.Matrix.ToString();

            // Passing true writes the list field directly, so RicReceiverMatrixListChanged is not
            // raised mid-setup; the single raise comes at the end of this method.
            FilterMatrixList(true);

            SubscribeToChangedEventsFromThisAid();

            RicReceiverMatrixListChanged?.Invoke(this, EventArgs.Empty);

            #endregion
        }

        /// <summary>
        /// Creates our own second instance of the acoustic options feature... one that will permit modeling receivers AND
        /// non-modeling receivers... we will use this for monitoring for any/all matrix changes being fired from the acoustic options.
        /// </summary>
        private void CreatePrivateAcousticOptionFeatureInstance()
        {
            // The clone is built from the configuration key current at first load, so later
            // receiver changes do not alter what was cloned.
            IVirtualHearingAid virtualHearingAidPrivate = CreateMecoVha(_hearingAidConfiguration.ToHearingAidConfigurationKey());

            _ourPrivateAcousticOptionFeature = virtualHearingAidPrivate.GetComponent<IAcousticOptionsFeature>();

            // subscribe only to the installation events (and manual programmer sets at startup via DeserializationCompleted)
            _ourPrivateAcousticOptionFeature.Earpiece.PositionChanged += PrivateInstance_Earpiece_PositionChanged;
            _ourPrivateAcousticOptionFeature.ModelingVent.PositionChanged += PrivateInstance_ModelingVent_PositionChanged;
            _ourPrivateAcousticOptionFeature.Earbud.PositionChanged += PrivateInstance_Earbud_PositionChanged;

            _acousticOptionsFeatureThisAid.RicReceiverType.PositionChanged += ThisAid_RicReceiverTypeChanged;
            _acousticOptionsFeatureThisAid.Earpiece.PositionChanged += ThisAid_Earpiece_PositionChanged;
            _acousticOptionsFeatureThisAid.ModelingVent.PositionChanged += ThisAid_ModelingVent_PositionChanged;
            _acousticOptionsFeatureThisAid.Earbud.PositionChanged += ThisAid_Earbud_PositionChanged;
        }


        /// <summary>
        /// Returns true if the two RIC receiver types match; false otherwise.
        /// Note: if both of the receiver types are NULL because the RIC receiver type adjustment feature
        /// is disabled, true is returned
        /// </summary>
        private bool RicReceiverTypeMatchesPrivateInstance => _acousticOptionsFeatureThisAid.RicReceiverType?.Position ==
                                                               _ourPrivateAcousticOptionFeature.RicReceiverType?.Position;

        /// <summary>
        /// Returns true if the two earpieces match; false otherwise.
        /// Note: if both earpieces are NULL because the Earpiece adjustment feature
        /// is disabled, true is returned
        /// </summary>
        private bool EarpieceMatchesPrivateInstance => _acousticOptionsFeatureThisAid.Earpiece?.Position ==
                                                               _ourPrivateAcousticOptionFeature.Earpiece?.Position;


        /// <summary>
        /// True between a rebuild of the configuration and the AfterMatrixChanged call that adopts
        /// it.
        /// </summary>
        private bool IsReceiverChangeInProgress => _cachedHearingAidConfigurationId != _hearingAidConfiguration.HearingAidConfigurationId;

        /// <summary>
        /// System is selecting a different earbud... for proper constructor usage by the caller, return silently if the earbuds are non-matching
        /// </summary>
        private void PrivateInstance_Earbud_PositionChanged(object sender,
                                                            PositionChangedEventArgs<Earbud> e)
        {
            // Copying back to this aid only when the receiver and earpiece already match stops a
            // position valid for one receiver from being pushed onto another; blocking it during a
            // receiver change also stops the two features from echoing each other.
            if (RicReceiverTypeMatchesPrivateInstance &&
                EarpieceMatchesPrivateInstance &&
                !IsReceiverChangeInProgress)
            {
                _acousticOptionsFeatureThisAid.Earbud.TrySetPosition(_ourPrivateAcousticOptionFeature.Earbud.Position);
            }
        }


        /// <summary>
        /// System is selecting a different modeling vent... for proper constructor usage by the caller, return silently if the earpieces are non-matching
        /// </summary>
        private void PrivateInstance_ModelingVent_PositionChanged(object sender,
                                                                  PositionChangedEventArgs<ModelingVent> e)
        {
            if (RicReceiverTypeMatchesPrivateInstance &&
                EarpieceMatchesPrivateInstance &&
                !IsReceiverChangeInProgress)
            {
                _acousticOptionsFeatureThisAid.ModelingVent.TrySetPosition(_ourPrivateAcousticOptionFeature.ModelingVent.Position);
            }
        }


        /// <summary>
        /// System is selecting a different earpiece... for proper constructor usage by the caller, return silently if the receivers are non-matching
        /// </summary>
        private void PrivateInstance_Earpiece_PositionChanged(object sender,
                                                              PositionChangedEventArgs<Earpiece> e)
        {
            if (RicReceiverTypeMatchesPrivateInstance && !IsReceiverChangeInProgress)
            {
                _acousticOptionsFeatureThisAid.Earpiece.TrySetPosition(_ourPrivateAcousticOptionFeature.Earpiece.Position);
            }
        }


        /// <summary>
        /// System is selecting a different receiver type...
        /// </summary>
        private void ThisAid_RicReceiverTypeChanged(object sender, PositionChangedEventArgs<RicReceiverType> e)
        {
            // The receiver type is mirrored without any condition, unlike the other handlers,
            // because the match checks in those handlers compare this value.
            _ourPrivateAcousticOptionFeature.RicReceiverType.Position = e.NewPosition;
        }

        /// <summary>
        /// System is selecting a different earpiece... for proper constructor usage by the caller, return silently if the receivers are non-matching
        /// </summary>
        private void ThisAid_Earpiece_PositionChanged(object sender,
                                                      PositionChangedEventArgs<Earpiece> e)
        {
            // No receiver-change guard here; this direction only feeds the private copy.
            if (RicReceiverTypeMatchesPrivateInstance)
            {
                _ourPrivateAcousticOptionFeature.Earpiece.TrySetPosition(_acousticOptionsFeatureThisAid.Earpiece.Position);
            }
        }


        /// <summary>
        /// System is selecting a different earbud... for proper constructor usage by the caller, return silently if the earpieces are non-matching
        /// </summary>
        private void ThisAid_Earbud_PositionChanged(object sender,
                                                    PositionChangedEventArgs<Earbud> e)
        {
            if (RicReceiverTypeMatchesPrivateInstance &&
                EarpieceMatchesPrivateInstance)
            {
                _ourPrivateAcousticOptionFeature.Earbud.TrySetPosition(_acousticOptionsFeatureThisAid.Earbud.Position);
            }
        }


        /// <summary>
        /// System is selecting a different modeling vent... for proper constructor usage by the caller, return silently if the earpieces are non-matching
        /// </summary>
        private void ThisAid_ModelingVent_PositionChanged(object sender,
                                                          PositionChangedEventArgs<ModelingVent> e)
        {
            if (RicReceiverTypeMatchesPrivateInstance && EarpieceMatchesPrivateInstance)
            {
                _ourPrivateAcousticOptionFeature.ModelingVent.TrySetPosition(_acousticOptionsFeatureThisAid.ModelingVent.Position);
            }
        }


        private void SubscribeToChangedEventsFromThisAid()
        {
            _deserializationNotifier.DeserializationCompleted += _deserializationNotifier_DeserializationCompleted;
        }

        /// <summary>
        /// First, right after the serialization subsystem restores the feature, ensure that we have a private instance of the feature ready
        /// Second, wait to initialize our own private features until both this and the MECO features in this aid are configured.
        /// This fires after the current aid has deserialized - whether from an INITIAL package or a custom
        /// package... or a MONITOR.PROG which makes sense to consider this since we offer an on-the-fly subset of receiver change capabilties
        /// </summary>
        private void _deserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            if (_hearingAidConfiguration.ShellCode == ShellCode.Simplex12CPureFitRIC)
            {
                // These go through the property setters, so the receiver type is applied first and
                // the matrix list is filtered for it before the matrix is chosen.
                RicReceiverTypeSelected = _acousticOptionsFeatureThisAid.RicReceiverType.Position;

                // convert it into a string, and let the unit testing exercise prove that the string conversion is indeed reversible
                RicReceiverMatrixSelected = _hearingAidConfiguration.Matrix.ToString();

                _ourPrivateAcousticOptionFeature.Earpiece.Position = _acousticOptionsFeatureThisAid.Earpiece.Position;

                // Disabled adjustments are skipped, since a position cannot be assigned to them.
                if (_ourPrivateAcousticOptionFeature.ModelingVent.Enabled)
                {
                    _ourPrivateAcousticOptionFeature.ModelingVent.Position =
                        _acousticOptionsFeatureThisAid.ModelingVent.Position;
                }

                if (_ourPrivateAcousticOptionFeature.Earbud.Enabled)
                {
                    _ourPrivateAcousticOptionFeature.Earbud.Position =
                        _acousticOptionsFeatureThisAid.Earbud.Position;
                }
            }
        }


        /// <summary>
        /// Based on the selected receiver type, we must update the list of available/compatible matrix values
        /// </summary>
        private void FilterMatrixList(bool stillInitializingAdjustments)
        {
            // Example: with ReceiverTypes {A:[S,P], B:[S]} and type P selected, the list is ["A"];
            // the sort is ordinal string order, not gain order.
            var filteredMatrices = new List<string>();

            foreach (MatrixWithReceiverTypeList mwrt in _matrixDataAllInstruments)
            {
                // This calls the getter, so during first load it reads the field that was just set
                // and does not re-enter setup.
                if (mwrt.ReceiverTypes.Contains(RicReceiverTypeSelected))
                {
                    filteredMatrices.Add(mwrt.Matrix.ToString());
                }
            }

            // pure alpha sort
            filteredMatrices.Sort();

            // When the selected matrix is absent, fallback by gain: with previous gain 60 and
            // candidates of gain 50, 70 and 85 there is no equal gain, so the 50 one is chosen;
            // with only 70 and 85 none is at or below 60, so the first alphabetical entry wins. An
            // empty list throws at index 0.
            if (stillInitializingAdjustments)
            {
                _ricReceiverMatrixList = filteredMatrices;
            }
            else
            {
                RicReceiverMatrixList = filteredMatrices;
            }

            // only pick a new matrix if the selected one is no longer available
            if (!RicReceiverMatrixList.Contains(RicReceiverMatrixSelected))
            {
                // yes, keep the gain consistent

                int gainOfPreviousMatrix = new Matrix(RicReceiverMatrixSelected).Gain;

                // if there is a matrix with the same gain, pick it...
                string sameGainMatrix = RicReceiverMatrixList.FirstOrDefault(m => new Matrix(m).Gain == gainOfPreviousMatrix);

                if (sameGainMatrix != null)
                {
                    RicReceiverMatrixSelected = sameGainMatrix;
                }
                else
                {
                    // otherwise use the next lower gain matrix, or the first one
                    string nextHighestGainMatrix =
                        RicReceiverMatrixList.OrderByDescending(m => new Matrix(m).Gain)
                                             .FirstOrDefault(m => new Matrix(m).Gain <= gainOfPreviousMatrix);

                    RicReceiverMatrixSelected = nextHighestGainMatrix ?? RicReceiverMatrixList[0];
                }
            }
        }


        /// <summary>
        /// Our last resort to create a SECOND (third...) CONCURRENT virtual hearing aid -- because the clones of the first may have ended up
        /// destroyed by the custom receiver logic, and that ain't permitted in our AO feature -- we instead need a second clone
        /// of the ORIGINAL instrument configuration.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">The configuration to use to clone.</param>
        /// <returns>The created vha.</returns>
        private IVirtualHearingAid CreateMecoVha(IHearingAidConfigurationKey hearingAidConfigurationKey)
        {
            // Copies of the patient and target data are passed to the clone rather than the shared
            // instances.
            var targetPreferences = new TargetPreferences(_targetPreferences.BinauralCorrection, _targetPreferences.AirBoneGapCorrectionPercentage);
            var patientData = new PatientData(_patientData.Birthdate, _patientData.Gender);

            return MecoVirtualHearingAidFactory.CreateClonedVirtualHearingAid(hearingAidConfigurationKey,
                                                              _firmwareConfigurationVersion,
                                                              _logicalParameterInterfaceVersion,
                                                              patientData,
                                                              targetPreferences,
                                                              _serializationOrchestrator,
                                                              _virtualHearingAidCreationData,
                                                              GetType().Name,
                                                              _virtualHearingAidFactory);
        }


        [NeedsDependencyAttribute]
        private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;

        [NeedsDependencyAttribute]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        [NeedsDependencyAttribute]
        private readonly IPatientData _patientData;

        [NeedsDependencyAttribute]
        private readonly ITargetPreferences _targetPreferences;

        /// <summary>
        /// Called after a matrix change has been applied for this and ALL listeners of this virtual hearing aid.
        /// </summary>
        /// <param name="newHearingAidConfiguration">The newly selected hearing aid configuration.</param>
        /// <param name="newReceiver">The new RIC receiver type ... or NULL if the RIC RECEIVERMODEL ADJUSTMENT service has been disabled.</param>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration,
                                       RicReceiverType newReceiver)
        {
            // Adopting the new configuration and its id together makes IsReceiverChangeInProgress
            // false again.
            _hearingAidConfiguration = newHearingAidConfiguration;
            _cachedHearingAidConfigurationId = _hearingAidConfiguration.HearingAidConfigurationId;
        }
    }
}
