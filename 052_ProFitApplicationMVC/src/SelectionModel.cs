/*
 * Keeps the product selection for a fitting session and turns it into fitting conditions. A
 * ProductSelectionManager built over this model's audiogram provider holds the per-side
 * selections. SetCurrentSelection loads them from office-system hearing aid data, and
 * SynchronizeOfficeSystemHearingAids writes them back. CurrentSide and CrosTransmitterSide are the
 * shared state: changing either raises PropertyChanged, and a side change also raises SideChanged.
 * CreateFittingConditionAsync builds simulated or retrieved conditions for the non-transmitter
 * sides, joins them, and pairs the simulated instruments.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.App.HearingAid.TranslationSupport;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.OppositeSidePairing;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using Shared.Framework.Components;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ProFit.Application.MVC
{
    public partial class SelectionModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created with the model and passed to the selection manager factory in the constructor,
        /// so the manager is built over this provider.
        /// </summary>
        private readonly SelectionAudiogramProvider _selectionAudiogramProvider = new SelectionAudiogramProvider();
        /// <summary>
        /// Side of the CROS transmitter. CreateFittingConditionAsync gives this side no condition,
        /// and CreateHAC uses it to choose the CROS device type.
        /// </summary>
        private Side _crosTransmitterSide;

        private FittingSide _CurrentSide = FittingSide.Binaural;
        private WeakMulticastDelegate<EventHandler> _SideChanged;

        public SelectionModel()
        {
            SelectionManager = ProductSelectionManagerFactory.CreateProductSelectionManager(_selectionAudiogramProvider);
        }

        public virtual void Dispose()
        {
            // Written to the field, not the property, so disposal raises neither SideChanged nor
            // PropertyChanged.
            _CurrentSide = FittingSide.None;
        }
        
        public ProductSelectionManager SelectionManager { get; }

        public Side CrosTransmitterSide
        {
            get { return _crosTransmitterSide; }
            set
            {
                // There is no equality check, so setting the same value still raises
                // PropertyChanged.
                _crosTransmitterSide = value;
                NotifyPropertyChanged("CrosTransmitterSide");
            }
        }

        public bool DisplayBinauralToggleButton => true;

        public bool IsNFMICrosDevice { get { return false; } }

        public FittingSide CurrentSide
        {
            get { return _CurrentSide; }
            set
            {
                // Setting the current value returns without raising either event.
                if (value == _CurrentSide)
                {
                    return;
                }

                _CurrentSide = value;
                // SideChanged is raised before PropertyChanged.
                OnSideChanged(EventArgs.Empty);
                NotifyPropertyChanged("CurrentSide");
            }
        }

        private void OnSideChanged(EventArgs args)
        {
            if (_SideChanged != null)
            {
                _SideChanged.Invoke.Invoke(this, args);
            }
        }

        [WeakEvent("_SideChanged")]
        public event EventHandler SideChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _SideChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _SideChanged, value); }
        }

        public virtual void SetCurrentSelection(IReadOnlyPair<IOfficeSystemHearingAid> hearingAids, out FittingSide invalidSide)
        {
            // Only the first hearing aid that has data is read. SynchronizeOfficeSystemHearingAids
            // gives every aid the same state, holding each side, so one aid is enough.
            PopulateSelectionManager(hearingAids.First(ha => ha.Data != null));
            // A side counts as invalid when it has a hearing aid but its selection failed to
            // deserialize; sides with no aid are never reported.
            invalidSide = SelectionManager.Selections.GetTrueSide(s => hearingAids[s.Side] != null && !s.AttemptedDeserializationSuccessful);
            // CurrentSide becomes the aids' supported sides minus the invalid one, which raises
            // SideChanged if the value differs.
            CurrentSide = hearingAids.SupportedSide.RemoveSide(invalidSide);
        }

        private void PopulateSelectionManager(IOfficeSystemHearingAid aid)
        {
            var managerState = aid.Data as ProductSelectionManagerState;
            if (managerState != null)
            {
                // The manager's own catalog ID overwrites the stored one before deserializing.
                // Data of any other type is ignored, and the selections stay as they were.
                managerState.CatalogID = SelectionManager.CatalogID;
                SelectionManager.DeserializeInto(managerState);
            }
        }

        public void SynchronizeOfficeSystemHearingAids(IOfficeSystemFittingSession session)
        {
            // Writes only when some aid lacks data and every aid's side has a selected instrument;
            // otherwise nothing changes.
            if (session.HearingAids.Any(aid => aid.Data == null) &&
                session.HearingAids.All(aid => SelectionManager.Selections[aid.Side]?.SelectedInstrumentConfig != null))
            {
                // One state object is shared: each Serialize call adds its side to it, and every
                // aid's Data points to that same object, including aids that already had data.
                var selectionManagerState = new ProductSelectionManagerState();
                foreach (var aid in session.HearingAids)
                {
                    SelectionManager.Serialize(aid.Side, selectionManagerState, CrosTransmitterSide);
                    aid.Data = selectionManagerState;
                }
            }
        }

        internal async Task<BinauralFittingCondition> CreateFittingConditionAsync(IOfficeSystemFittingSession retrievedSession)
        {
            // One composer serves the conditions of both sides.
            var audiogramComposer = new FittingAudiogramComposer();
            
            IPair<MonauralFittingCondition> fittingConditions = new Pair<MonauralFittingCondition>();
            // The sides run in parallel, each writing its own entry, and the CROS transmitter side
            // is removed first so it gets no condition. Without a retrieved session, a side gets a
            // simulated condition only if it has a selection. With a session, a side gets a loaded
            // condition only if the session holds a fitting for it.
            Parallel.ForEach(FittingSide.Binaural.RemoveSide(CrosTransmitterSide).GetDormerex2SingleSideIterator(), (side) => 
                                                                                    fittingConditions[side] = retrievedSession == null ? (!SelectionManager.Selections[side].HasSelection ? null : new SimulatedInstrumentFittingCondition(CreateHAC(side), side, audiogramComposer))
                                                                                             : (retrievedSession.Fittings[side] == null ? null : new LoadedFromOfficeSystemFittingCondition(retrievedSession, side, audiogramComposer)));
            if(fittingConditions.All(c => c is SimulatedInstrumentFittingCondition))
                BasicLogManager.GetLogger(GetType()).Info("Start New Fitting. Fitting Type: Simulation");
            else
                BasicLogManager.GetLogger(GetType()).Info("Start New Fitting. Fitting Type: Retrieved (Simulation)");
            // Right is passed first, matching the constructor.
            var bfc = new BinauralFittingCondition(fittingConditions.Right, fittingConditions.Left);
            // Marked NewLive in both the simulated and the retrieved case.
            bfc.FittingType = FittingType.NewLive;
            var rightHAC = bfc.GetMarketedHearingAidController(Side.Right);
            var leftHAC = bfc.GetMarketedHearingAidController(Side.Left);
            // A side with no condition passes a null controller, and then no pairing happens.
            await PairSimulatedInstrumentsAsync(rightHAC?.HearingAidController, leftHAC?.HearingAidController);
            BenchmarkController.OnSimulationStarted(bfc.GetMarketedHearingAidController(Side.Left), bfc.GetMarketedHearingAidController(Side.Right));
            return bfc;
        }

        private static async Task PairSimulatedInstrumentsAsync(IHearingAidController rightHAC, IHearingAidController leftHAC)
        {
            var service = new Pair<IOppositeSidePairingService>(rightHAC?.GetComponent<IOppositeSidePairingService>(), leftHAC?.GetComponent<IOppositeSidePairingService>());
            // Pairs only when both sides supply a pairing service, with the left service pairing
            // to the right one. ConfigureAwait(false) lets the rest run without the captured
            // context.
            if (service.SupportedSide == FittingSide.Binaural)
            {
                await service.Left.TryPairWithAsync(service.Right)
                        .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the simulated hearing aid controller of the product selected on the side, with the patient's data and the
        /// target preferences as a live aid gets them (the binaural correction where the side is part of a CROS system).
        /// </summary>
        private IMarketedHearingAidController CreateHAC(Side side)
        {
            var selection = SelectionManager.Selections[side].GetSelectedHearingAidSelectionConfiguration();
            var repositoryContainer = NGDataUtils.RepositoryContainer;
            var commonDataPath = TeldeLiaDataPath.CommonInstance;
            // A side that is the transmitter or the receiver takes the BinauralCorrection
            // preference; any other side gets 0.
            var binauralCorrection = GetCrosDeviceTypeForSide(side) != CrosDeviceType.None
                ? UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.BinauralCorrection)
                : 0;
            var targetPreferences = new TargetPreferences(binauralCorrection, UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.appPrefsFitLevelPercentageMPO));

            // The target audience and locale preferences plus both translation sets form one
            // context, shared by virtual fitting and fitting service discovery.
            var appContext = new PRINOZO.App.HearingAid.TranslationSupport.AppContext(
                UserPreferencesManagerProxy.Manager.GetStringPreference(UserPreference.TargetAudience),
                UserPreferencesManagerProxy.Manager.GetStringPreference(UserPreference.Locale),
                commonDataPath,
                NGTranslationUtils.MelverexTranslations,
                NGTranslationUtils.Dormerex2Translations);
            var vhaFactory = VhaUtils.CreateVhaFactory(commonDataPath, repositoryContainer,
                new AppVirtualFittingServiceReflectionDiscoveryMechanism(appContext, DiscoveryMechanism.GetVirtualFittingServiceDiscoveryMechanism()));

            // The logger is bound to this class's category. The same MDA block provider feeds both
            // the version provider and the default value provider.
            var mdaBlockProvider = new MdaBlockProvider(commonDataPath, ((Logger)Logger.Common()).BindCategory(typeof(SelectionModel)));
            var defaultMdaValueProvider = new SimulationDefaultMdaValueProvider(
                new SimulationMdaVersionProvider(mdaBlockProvider, commonDataPath, new DefaultFirmwareMetadataProvider(commonDataPath)),
                mdaBlockProvider,
                new CompositeParameterNameResolver(new IParameterNameResolver[]
                {
                    DefaultParameterNameResolver.Common,
                    FullyQualifiedParameterNameResolver.Common
                }));

            // The configuration key comes from the side's selected instrument, the firmware from
            // the selected configuration, and the patient data from the shared provider at call
            // time.
            return new MarketedHearingAidControllerFactory().CreateForSimulation(
                SelectionManager.Selections[side].SelectedInstrumentConfig.MarketedHearingAidConfiguration.ToMarketedHearingAidConfigurationKey(),
                commonDataPath,
                vhaFactory,
                defaultMdaValueProvider,
                PatientDataProvider.Instance.GetPatientData(),
                targetPreferences,
                new InstrumentValueTranslatorFactory(),
                selection.FirmwareConfiguration,
                fittingServiceDiscoveryMechanism: new AppFittingServiceReflectionDiscoveryMechanism(appContext, DiscoveryMechanism.GetFittingServiceDiscoveryMechanism()),
                side: side);
        }

        private CrosDeviceType GetCrosDeviceTypeForSide(Side side)
        {
            // Example with CrosTransmitterSide = Right: Right gives Transmitter and Left gives
            // Receiver.
            if (CrosTransmitterSide == side)
            {
                return CrosDeviceType.Transmitter;
            }
            else if (CrosTransmitterSide == side.GetOtherSide())
            {
                return CrosDeviceType.Receiver;
            }
            return CrosDeviceType.None;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers, no event args object is built.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
}
