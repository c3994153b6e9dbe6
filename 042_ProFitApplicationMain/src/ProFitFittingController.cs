/*
 * Coordinates one fitting session for a pair of hearing instruments. After the base controller
 * initialises its state, OnStateInitialized builds the graph and real-time mediators, the per-side
 * graphing data and a parent MEF container, and it does so in that order. The parent container
 * exports this controller's own members and some session-wide services. Child containers layered
 * on top of it give each fitting view or modal dialog its own part instances. The rest handles
 * side selection, best fit, audiogram prompts, memory-linking preferences, time constants during
 * speech-signal playback and a single cached technical toolbox window, and Dispose releases it
 * all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Application.FittingViews.Reports.Header;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Application.Main.Commands.Menu;
using ProFit.Application.Main.FittingViewsServices;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.Main.Directors;
using ProFit.Application.Main.Managers;
using ProFit.Application.Main.Menu;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Application.TechnicalToolbox;
using ProFit.DataTracking;

using Zenrovio.Shared.Controls.WPF;
using global::Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using ProFit.Controls.General.WPF.BinauralConfirmationDialog;
using ProFit.Controls.CustomMessageCore;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Configuration;
using ProFit.Framework.Undo;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;

using LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode;
using GCSettings = System.Runtime.GCSettings;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Exported so that MEF can pull the controller's exported properties and methods into the
    /// parent container built by CreateFittingParentContainer.
    /// </summary>
    [Export]
    public class ProFitFittingController : FittingController
    {
        #region Private Fields

        /// <summary>
        /// Built once per process when the type is initialised, and shared by every controller
        /// instance and every child container it creates.
        /// </summary>
        private static readonly ComposablePartCatalog _FittingAssemblyCatalog = CreateFittingAssemblyCatalog();

        /// <summary>
        /// Null until OnStateInitialized runs and again after Dispose; child containers created
        /// while it is null have no parent exports.
        /// </summary>
        private CompositionContainer _fittingParentContainer;
        private readonly ICopyHelper _CopyHelper;
        private TechnicalToolboxWindow _technicalToolboxWindow;
        /// <summary>
        /// Filled lazily on the first read of DisplayMenuItemCommands and then kept for the
        /// controller's lifetime.
        /// </summary>
        private Dictionary<MenuItemCommand, ICheckableButtonCommand> _displayMenuItemCommands;
        private GraphDisplayModeMediator _GraphDisplayModeMediator;
        /// <summary>
        /// Set after a switch to fast time constants, so that the next non-playing state change
        /// restores the original constants exactly once.
        /// </summary>
        private bool _restoreSlowTimeConstants;
        private readonly GeneralTabUserPreferencesFacade _generalUserPreferences;
        /// <summary>
        /// Constructed here so the property is never null before initialisation; it is only wired
        /// to the model in OnStateInitialized.
        /// </summary>
        private RealTimePresentationMediator _realTimePresentationMediator = new RealTimePresentationMediator(new RealTimeDisplayManager());

        #endregion

        #region Constructors

        /// <summary>
        /// Creates only objects that need no fitting state; anything that depends on Model waits
        /// for OnStateInitialized.
        /// </summary>
        public ProFitFittingController(SessionControllerBase parent, ICommunicationsServiceProvider commServices)
            : base(parent, commServices)
        {
            _generalUserPreferences = new GeneralTabUserPreferencesFacade();
            EnvironmentChangeObserver = new EnvironmentChangeObserver(this);
            _CopyHelper = new CopyHelper();
        }
        #endregion

        #region Public Exported Properties

        /// <summary>
        /// The left and right exports share the IFittingInstrument contract and differ only by
        /// name, so importers must ask for "left" or "right".
        /// </summary>
        [Export("left", typeof(IFittingInstrument))]
        public IFittingInstrument LeftInstrument
        {
            get { return Model.LeftFittingInstrument; }
        }

        [Export("right", typeof(IFittingInstrument))]
        public IFittingInstrument RightInstrument
        {
            get { return Model.RightFittingInstrument; }
        }

        [Export("SwapFitSavedSessionHearingAidData", typeof(IReadOnlyPair<ProFit.Framework.Communications.Interfaces.ISavedSessionHearingAidData>))]
        public IReadOnlyPair<ProFit.Framework.Communications.Interfaces.ISavedSessionHearingAidData> SwapFitSavedSessionHearingAidData
        {
            get
            {
                return Model.SwapFitSavedSessionHearingAidData;
            }
        }

        /// <summary>
        /// Exported both as the concrete FittingModel and as IFittingModel, so importers of either
        /// type get the same Model instance.
        /// </summary>
        [Export]
        [Export(typeof (IFittingModel))]
        public FittingModel FittingModel
        {
            get { return Model; }
        }

        [Export]
        public IRealTimeManager RealTimeManager
        {
            get { return Model.FittingDataManager.RealTimeManager; }
        }

        [Export]
        public ICommunicationsServiceProvider CommunicationsServiceProvider
        {
            get { return CommServices; }
        }

        [Export]
        public IFittingServices FittingServices
        {
            get { return CommServices.GetInterface<IFittingServices>(); }
        }

        /// <summary>
        /// Comes from a process-wide singleton rather than from this session's model, so every
        /// session shares one undo manager.
        /// </summary>
        [Export]
        public IUndoManager UndoManager
        {
            get { return GlobalFittingData.Instance.UndoMgr; }
        }

        [Export]
        public ICopyHelper CopyHelper
        {
            get { return _CopyHelper; }
        }

        /// <summary>
        /// Maps each graph display menu entry to its checkable command; an entry's value is null
        /// when the menu command does not implement ICheckableButtonCommand.
        /// </summary>
        [Export]
        public Dictionary<MenuItemCommand, ICheckableButtonCommand> DisplayMenuItemCommands
        {
            get
            {
                // Lazy creation means MenuManager is first queried when this property is read, not
                // when the controller is constructed.
                if (_displayMenuItemCommands == null)
                    _displayMenuItemCommands = new Dictionary<MenuItemCommand, ICheckableButtonCommand>
                    {
                        {MenuItemCommand.g2CSPL, MenuManager.Instance.GetCommand(MenuItemId.Display_GV_2CSPL) as ICheckableButtonCommand},
                        {MenuItemCommand.g2CG, MenuManager.Instance.GetCommand(MenuItemId.Display_GV_2CG) as ICheckableButtonCommand},
                        {MenuItemCommand.gSRESPL, MenuManager.Instance.GetCommand(MenuItemId.Display_GV_SRESPL) as ICheckableButtonCommand},
                        {MenuItemCommand.gSIG, MenuManager.Instance.GetCommand(MenuItemId.Display_GV_SIG) as ICheckableButtonCommand},
                        {MenuItemCommand.gMulticurve, MenuManager.Instance.GetCommand(MenuItemId.Display_GV_Multicurve) as ICheckableButtonCommand},
                        {MenuItemCommand.gSpeech, MenuManager.Instance.GetCommand(MenuItemId.Display_Speech) as ICheckableButtonCommand},
                        {MenuItemCommand.gSinusoid, MenuManager.Instance.GetCommand(MenuItemId.Display_Sinusoid) as ICheckableButtonCommand},
                        {MenuItemCommand.gInput, MenuManager.Instance.GetCommand(MenuItemId.Display_Input) as ICheckableButtonCommand},
                        {MenuItemCommand.gDeviceGain, MenuManager.Instance.GetCommand(MenuItemId.Display_DeviceGain) as ICheckableButtonCommand},
                    };
                return _displayMenuItemCommands;
            }
        }

        [Export]
        public VoiceIndicatorsDownloadManager VoiceDownloadManager
        {
            get { return Model.FittingDataManager.VoiceIndicatorsDownloadManager; }
        }

        /// <summary>
        /// Assigned only when a side is in a live fitting at initialisation; otherwise it stays
        /// null for the whole session.
        /// </summary>
        [Export]
        public IRIDChangeManager RIDChangeManager { get; private set; }

        #endregion

        #region Public Override Properties

        public override bool IsInFitting
        {
            get { return CurrentViewManager.Instance.IsInFitting; }
        }

        #endregion

        /// <summary>
        /// Picks the assembly's public types that carry a class-level Export attribute and whose
        /// namespace is the fitting-views namespace or one nested under it.
        /// </summary>
        private static ComposablePartCatalog CreateFittingAssemblyCatalog()
        {
            // The fitting views (096) were an assembly of their own; here they share one with the main parts (042), whose
            // exports the controller and the child containers give: the catalog keeps to the fitting views' namespace.
            var fittingViews = typeof(BinauralFittingViewModel).Namespace;
            // Appending "." before StartsWith stops sibling namespaces from matching. With root N,
            // the namespace N.FineTuning is kept, while NExtra is not, although it starts with the
            // same letters.
            var exportedTypes = typeof(BinauralFittingViewModel).Assembly.GetExportedTypes().Where(type => Attribute.IsDefined(type, typeof(ExportAttribute))
                && (type.Namespace == fittingViews || type.Namespace?.StartsWith(fittingViews + ".", StringComparison.Ordinal) == true));
            // A TypeCatalog over a fixed list is used so the filter runs only once; each container
            // that uses it still creates its own part instances.
            return new TypeCatalog(exportedTypes);
        }

        //This container holds all the container
        //bits that are local to an instance of the fitting domain.
        //This should ensure that each new fitting sesstion will create
        //zero or more new instances of various references to objects
        //needed to fit a pair of aids.
        public CompositionContainer CreateFittingChildContainer()
        {
            // Session-local parts added next to the fitting-views catalog; each new container
            // built from this list creates fresh instances of these types.
            var types = new[]
            {
                typeof(DataContextServiceProvider),
                typeof(ProFit.Application.FittingViews.FineTuning.IVisualCuesMediatorService),
                typeof(IGenerateToneSequenceProvider),
                typeof(CommonReportDataProvider),
                typeof(VisibilityManagerFactory),
                typeof(FittingModelShowingRMSValue),
                typeof(WasSideOriginallyLiveProvider),
                typeof(IsAudiogramInSituProvider),
                typeof(PromptToFlattenResponse),
                typeof(PromptForSettingConflict),
                typeof(PromptForAutoSleepTinnitusConflict),
                typeof(PromptForDataLoggingDisable),
                typeof(DummyBinauralFittingDataProvider),
            };

            TypeCatalog catalog = new TypeCatalog(types);

            // Parts are resolved first from the aggregate of both catalogs and then from the
            // parent container, which supplies the controller's exports and the session-wide
            // services.
            var container = new CompositionContainer(
                new AggregateCatalog(_FittingAssemblyCatalog, catalog), _fittingParentContainer);

            return container;
        }

        /// <summary>
        /// This container holds all the container
        /// bits that are local to an instance of the fitting domain.
        /// This should ensure that each new fitting sesstion will create
        /// zero or more new instances of various references to objects
        /// needed to fit a pair of aids.
        ///
        /// This special version accepts data context provide as a parameter
        /// and is intended to be used for modal dialogs that need access
        /// to fitting data context on top of a backdrop of which side is selected
        /// and which view is current.
        /// </summary>
        /// <param name="provider">An IDataContextServiceProvider</param>
        /// <returns>A new container which inherits from the fitting application
        /// global composition container, then adds new children to support 
        /// a particular view, separate from the fitting container's current view.</returns>
        public CompositionContainer CreateFittingChildContainer(DataContextServiceProvider provider)
        {
            // Builds the ordinary child container first, then adds the provider's exports on top
            // of it; a null provider yields the plain child container.
            var container = CreateFittingChildContainer();
            //The only reason I actually need to special case this version of
            //the composition container is that I take advantage of the
            //constructor injection ability of the composition container.
            if (provider != null)
            {
                // Exporting the same instance under many contracts lets parts with importing
                // constructors take whichever interface they need and still share one provider
                // object.
                container.ComposeExportedValue(provider);
                container.ComposeExportedValue<IServiceProvider>(provider);
                container.ComposeExportedValue<ProFit.Controls.General.WPF.IIsActive>(provider);
                // Each "as" cast gives null when the provider does not implement that interface.
                container.ComposeExportedValue(provider as IEventTransactionManager);
                container.ComposeExportedValue(provider as ICurrentSideProvider);
                container.ComposeExportedValue(provider as ICurrentMemoryIndexProvider);
                container.ComposeExportedValue(provider as INavigationServices);
                container.ComposeExportedValue(provider as IDisplayServices);
                container.ComposeExportedValue(provider as IConfirmResetDataLogServices);
                container.ComposeExportedValue(provider as IBinauralFittingDataProvider);
                container.ComposeExportedValue(provider as IFirmwareUpgradeProvider);
                container.ComposeExportedValue(provider as IReceiverChangeCompletedProvider);
                container.ComposeExportedValue(provider as IBestFitProvider);
                container.ComposeExportedValue(provider as IWinningTranslatedSynonymProvider);
                container.ComposeExportedValue(provider as IMemoryEnvironmentProvider);
                container.ComposeExportedValue(provider as IRealTimeProvider);
                container.ComposeExportedValue(provider as IFittingViewModelContext);
                container.ComposeExportedValue(provider as IEditHALockCodeKey);
                container.ComposeExportedValue(provider as ISuspendGraphAutoCentering);
                container.ComposeExportedValue(provider as IUndoService);
                container.ComposeExportedValue(provider as IMediaPlayerService);
            }
            return container;
        }

        /// <summary>
        /// Called once per session from OnStateInitialized; the result becomes the parent of every
        /// child container.
        /// </summary>
        private static CompositionContainer CreateFittingParentContainer(ProFitFittingController fittingController)
        {
            AggregateCatalog catalog = new AggregateCatalog();
            catalog.Catalogs.Add(
                new TypeCatalog(typeof(ProFitFittingController)));

            // Export any services that are supported for the entire fitting lifetime 
            catalog.Catalogs.Add(
                new TypeCatalog(GetFittingLifetimeServiceTypes()));

            // Create a parent catalog.
            var container = new CompositionContainer(catalog);

            // Compose this instance - exports - the controller
            var batch = new CompositionBatch();
            // Adding the existing instance makes MEF use this controller's exported properties and
            // methods, including the named left and right instruments, instead of building a
            // separate controller.
            batch.AddPart(fittingController);
            container.Compose(batch);
            // The communications view, the exception manager and a report scope provider built
            // with false are added as ready-made values, not created from a catalog.
            container.ComposeExportedValue<ICommunicationsUI>(ProFitController.Instance.CommunicationsController.CurrentView);
            container.ComposeExportedValue(UnhandledExceptionManager.Instance);
            container.ComposeExportedValue(new ReportScopeProvider(false));

            return container;
        }

        /// <summary>
        /// Types listed here are created once inside the parent container and live for the whole
        /// fitting session.
        /// </summary>
        private static IEnumerable<Type> GetFittingLifetimeServiceTypes()
        {
            yield return typeof (FittingFeatureSupportService);
        }

        /// <summary>
        /// Exported as a factory delegate, so each importer call produces fresh report data from
        /// the current model instead of a captured snapshot.
        /// </summary>
        [Export(typeof(Func<CommonReportData>))]
        public CommonReportData GetReportData()
        {
            return GetCommonReportData(
                Model, VersionNumberProvider.Instance, GetCommonReportDataHeaderImage);
        }

        internal EnvironmentChangeObserver EnvironmentChangeObserver { get; private set; }

        /// <summary>
        /// The base class is initialised first, because everything that follows reads Model and
        /// FittingModel.
        /// </summary>
        protected override void OnStateInitialized()
        {
            base.OnStateInitialized();
            // Created before the parent container, which exports this mediator through the
            // GraphDisplayModeMediator property.
            _GraphDisplayModeMediator = new GraphDisplayModeMediator(this);
            RealTimePresentationMediator.RealTimeDisplayManager.Initialize(FittingModel.FittingDataManager);
            RealTimePresentationMediator.Initialize(
                FittingModel,
                FittingModel.FittingDataManager.RealTimeManager,
                FittingModel.FittingDataManager.RealTimeCaptureManager,
                AppController.Instance);

            // Dispose removes this subscription; without that, the media player singleton would
            // keep this controller alive.
            MediaPlayerManager.Instance.PlayStateChanged += MediaPlayerManager_PlayStateChanged;

            _generalUserPreferences.EnableOneWayMemoryLinkingChanged += GeneralUserPreferences_EnableOneWayMemoryLinkingChanged;
            // Applies the stored preference to both instruments at start, since the change event
            // only fires on later edits.
            PushMemoryLinkingStyleUserPreferenceToInstrument(LeftInstrument);
            PushMemoryLinkingStyleUserPreferenceToInstrument(RightInstrument);

            LeftGraphingData = new StandardGraphingData(this, PRINOZO.Common.ComponentFramework.Data.Side.Left);
            RightGraphingData = new StandardGraphingData(this, PRINOZO.Common.ComponentFramework.Data.Side.Right);

            // RIDChangeManager is created only for a live fitting on at least one side; offline
            // sessions export a null value for it.
            if (CommServices.CommunicationsManager.ProgrammerModel.IsEitherSideInALiveFitting())
            {
                RIDChangeManager = new RIDChangeManager(Model, CommServices.CommunicationsManager.ProgrammerModel.DeviceModels);
            }

            // Composed last, once the mediators, graphing data and RIDChangeManager that its
            // exports read have been assigned.
            _fittingParentContainer = CreateFittingParentContainer(this);
        }

        /// <summary>
        /// Relies on the mediator created in OnStateInitialized; a null view is ignored.
        /// </summary>
        public override void UpdateGraphDisplay(IFittingView currentFittingView)
        {
            if (currentFittingView != null)
            {
                _GraphDisplayModeMediator.RefreshGraphDisplayMode(currentFittingView);
            }
        }

        public IGraphingData LeftGraphingData { get; private set; }

        public IGraphingData RightGraphingData { get; private set; }

        /// <summary>
        /// Any side that is not Left falls to the right data. For example, FittingSide.Binaural
        /// returns RightGraphingData.
        /// </summary>
        public IGraphingData GetGraphingDataForSide(FittingSide side)
        {
            return side != FittingSide.Left ? RightGraphingData : LeftGraphingData;
        }

        #region Menu commands and mediator sourceData

        /// <summary>
        /// One mediator instance answers all seven graph-state contracts, so every importer sees
        /// the same display state.
        /// </summary>
        [Export(typeof(IShowingGain))]
        [Export(typeof(ICouplerChanged))]
        [Export(typeof(IInputStimulusChanged))]
        [Export(typeof(IShowingMulticurve))]
        [Export(typeof(IShowingInputStimulus))]
        [Export(typeof(IShowingDeviceGain))]
        [Export(typeof(IShowingGraphIndicatorButtons))]
        public GraphDisplayModeMediator GraphDisplayModeMediator
        {
            get { return _GraphDisplayModeMediator; }
        }

        protected override string GetGraphDisplayModeTitle(Side side)
        {
            return GraphDisplayModeMediator.GetGraphDisplayModeTitle(side);
        }

        /// <summary>
        /// holds on to the previously selected frequencies when going to Speech mode.  Helps users select the same frequencies each
        /// time.
        /// </summary>
        private Pair<List<FrequencyRange>> _selectedFrequencyRanges = new Pair<List<FrequencyRange>>(null, null);

        /// <summary>
        /// Returns null for a side until StoreSelectedFrequencyRanges has stored a list for it.
        /// </summary>
        public List<FrequencyRange> RetrieveSelectedFrequencyRanges(Side side)
        {
            return _selectedFrequencyRanges[side];
        }

        public void StoreSelectedFrequencyRanges(FittingSide side, List<FrequencyRange> ranges)
        {
            _selectedFrequencyRanges[side] = ranges;
        }

        #endregion Menu commands and mediator sourceData

        #region Event Handlers

        /// <summary>
        /// Runs on every play-state change. The first branch switches the aid to fast time
        /// constants while an ISTS file plays, and the second branch puts the original constants
        /// back afterwards.
        /// </summary>
        private void MediaPlayerManager_PlayStateChanged(object sender, EventArgs e)
        {
            // Only ISTS playback triggers the switch; playing any other file falls through to the
            // restore check.
            if (MediaPlayerManager.Instance.PlayState == PlayState.Playing && RealTimeCaptureGraphics.IsISTSFileCurrentlyPlaying)
            {
                try
                {
                    ProFitController.Instance.View.SetCursor(CursorType.WaitCursor);
                    CommServices.GetInterface<ITimeConstantsServices>().SetAidToFastTimeConstants(Model.SupportedSide);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Error("Eating exception during ISTS sound playback, probably due to a 'sync write' of fast time constants", null);
                    BasicLogManager.GetLogger(GetType()).Error(ex.Message, null);
                    BasicLogManager.GetLogger(GetType()).Error(ex.StackTrace, null);
                }
                finally
                {
                    ProFitController.Instance.View.RestoreCursor(CursorType.WaitCursor);
                    // Set in finally, so the restore is still attempted later even when the switch
                    // to fast constants threw. For example, Play ISTS sets the flag to true, Stop
                    // restores the constants and clears the flag, and a second Stop does nothing.
                    _restoreSlowTimeConstants = true;
                }
            }
            else if (_restoreSlowTimeConstants)
            {
                // Reached when playback is not an ISTS file in the Playing state and a
                // fast-constant switch happened earlier.
                try
                {
                    ProFitController.Instance.View.SetCursor(CursorType.WaitCursor);
                    CommServices.GetInterface<ITimeConstantsServices>().RestoreAidToOriginalTimeConstants(Model.SupportedSide);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Error("Eating exception during ISTS sound playback, probably due to a 'sync write' of restore time constants", null);
                    BasicLogManager.GetLogger(GetType()).Error(ex.Message, null);
                    BasicLogManager.GetLogger(GetType()).Error(ex.StackTrace, null);
                }
                finally
                {
                    ProFitController.Instance.View.RestoreCursor(CursorType.WaitCursor);
                    _restoreSlowTimeConstants = false;
                }
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Releases the mediators first and unhooks singleton events, then clears the director
        /// cache, graphing data, parent container and RIDChangeManager before calling the base
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            _realTimePresentationMediator?.Dispose();
            _realTimePresentationMediator = null;

            _GraphDisplayModeMediator?.Dispose();
            _GraphDisplayModeMediator = null;

            // HasInstance is checked so Dispose does not touch MediaPlayerManager.Instance when no
            // instance exists.
            if (MediaPlayerManager.HasInstance)
            {
                MediaPlayerManager.Instance.PlayStateChanged -= MediaPlayerManager_PlayStateChanged;
            }

            if (_generalUserPreferences != null)
            {
                _generalUserPreferences.EnableOneWayMemoryLinkingChanged -= GeneralUserPreferences_EnableOneWayMemoryLinkingChanged;
            }

            // Drops references to the directors so they are not kept alive past the session.
            _MostRecentlyCreatedCompatibleDirector.Clear();

            LeftGraphingData?.Dispose();
            LeftGraphingData = null;

            RightGraphingData?.Dispose();
            RightGraphingData = null;

            _fittingParentContainer?.Dispose();
            _fittingParentContainer = null;

            RIDChangeManager?.Dispose();
            RIDChangeManager = null;

            base.Dispose();

            EnvironmentChangeObserver = null;
            _selectedFrequencyRanges = null;
            // Closing the window raises Closed, whose handler disposes the toolbox view model and
            // clears the field.
            _technicalToolboxWindow?.Close();
        }

        #region Director manipulation support

        /// <summary>
        /// Holds one director per FittingDirectorType; storing a newer director of the same type
        /// replaces the older one.
        /// </summary>
        private readonly Dictionary<FittingDirectorType, FittingDirector> _MostRecentlyCreatedCompatibleDirector = new Dictionary<FittingDirectorType, FittingDirector>();

        /// <summary>
        /// Returns null when no director of the same type has been stored, or when the type is
        /// Other; a null director argument throws.
        /// </summary>
        public Director GetMostRecentlyCreatedCompatibleDirector(FittingDirector director)
        {
            FittingDirector result = null;
            FittingDirectorType type = director.FittingDirectorType;
            if (type != FittingDirectorType.Other)
            {
                _MostRecentlyCreatedCompatibleDirector.TryGetValue(type, out result);
            }
            return result;
        }

        /// <summary>
        /// Directors of type Other are never stored, so GetMostRecentlyCreatedCompatibleDirector
        /// never returns one.
        /// </summary>
        public void SetMostRecentlyCreatedCompatibleDirector(FittingDirector director)
        {
            FittingDirectorType type = director.FittingDirectorType;
            if (type != FittingDirectorType.Other)
            {
                _MostRecentlyCreatedCompatibleDirector[type] = director;
            }
        }

        #endregion

        #region Report support
        protected override ImageSource GetCommonReportDataHeaderImage()
        {
            return ReportHeaderWpfImageProvider.GetReportHeaderImage();
        }
        #endregion

        #region Gesture support
        public void Gesture_SelectLeftSideButtonClicked()
        {
            Model.CurrentSide = FittingSide.Left;
        }

        public void Gesture_SelectRightSideButtonClicked()
        {
            Model.CurrentSide = FittingSide.Right;
        }

        public void Gesture_SelectBinauralSideButtonClicked()
        {
            Model.CurrentSide = FittingSide.Binaural;
        }

        /// <summary>
        /// With no argument, best fit uses BestFitMode.Realization.
        /// </summary>
        public void Gesture_BestFitButtonClicked()
        {
            Gesture_BestFitButtonClicked(BestFitMode.Realization);
        }

        /// <summary>
        /// The mode name is recorded for tracking before the model runs the best fit.
        /// </summary>
        public void Gesture_BestFitButtonClicked(BestFitMode mode)
        {
            TrackData.BestFitClicked(mode.ToString());
            Model.DoBestFit(mode);
        }

        protected override void LeftBestFitter_NeedsPermissionToModifyReserveGain(ref bool allow)
        {
            PromptForModifyReserveGainDuringBestFit(FittingSide.Left, ref allow);
        }

        protected override void RightBestFitter_NeedsPermissionToModifyReserveGain(ref bool allow)
        {
            PromptForModifyReserveGainDuringBestFit(FittingSide.Right, ref allow);
        }

        /// <summary>
        /// Builds a warning with three translated lines and a caption that names the side, shows it
        /// in a message box, and writes the answer back through bAllow.
        /// </summary>
        public void PromptForModifyReserveGainDuringBestFit(FittingSide side, ref bool bAllow)
        {
            StringBuilder message = new StringBuilder();
            //To support many different languages, I decided to write code instead of
            //much simpler code that would have been shorter to write if I had decided
            //that target languages would have the same word order.

            //Part of the problem: "You are about to adjust the reserve gain."
            message.Append(UITranslator.GetString(ProFitStringKeys.ProFitString_369));
            message.Append(Environment.NewLine + Environment.NewLine);

            //"Anytime you adjust the fitting, ProFit must perform a best fit analysis."
            message.Append(UITranslator.GetString(ProFitStringKeys.ProFitString_FittingChangeMessageBox_Message1));
            message.Append(Environment.NewLine);

            //"This will override your reserve gain adjustment."
            message.Append(UITranslator.GetString(ProFitStringKeys.ProFitString_FittingChangeMessageBox_Message2));
            message.Append(Environment.NewLine);

            StringBuilder caption = new StringBuilder();

            //You are about to adjust the fitting in
            caption.Append(UITranslator.GetString(ProFitStringKeys.ProFitString_3664));
            caption.Append(' ');

            // Only Left and Right add a side phrase; any other side leaves the caption as the
            // prefix followed by a trailing space.
            switch (side)
            {
                case FittingSide.Right:
                    //"the right aid
                    caption.Append(UITranslator.GetString(ProFitStringKeys.ProFitString_3551));
                    break;
                case FittingSide.Left:
                    //"the left aid
                    caption.Append(UITranslator.GetString(ProFitStringKeys.ProFitString_3088));
                    break;
            }

            // The dialog blocks until the user answers, and the best fitter's ref flag is set from
            // its result.
            string response = SimpleCustomWpfMessageBox.Show(message.ToString(), caption.ToString(), MessageBoxButtons.OKCancel, CustomMessageBoxIcon.Exclamation);
            bAllow = response.Equals(CustomMessageBoxResult.Yes);
        }

        public RealTimePresentationMediator RealTimePresentationMediator
        {
            get { return _realTimePresentationMediator; }
        }

        #endregion Gesture support

        /// <summary>
        /// Offers at most one in-situ audiogram prompt: it checks binaural first, then left, then
        /// right, and shows the first one that is available.
        /// </summary>
        public void DoAudiometerScreenLeaveLogic()
        {
            // Binaural audiogram
            if (Model.FittingDataManager.InSituAudiogramManager.CanUserUseInSituAudiogramInFitting(FittingSide.Binaural))
            {
                // Binaural in-situ audiogram available - ask if user would like to
                // use this data in fitting.
                var viewModel = new BinauralConfirmationViewModel(
                    UITranslator.GetString(ProFitStringKeys.DoBestFit_BinauralAudiogramConfirmation_Description),
                    UITranslator.GetString(ProFitStringKeys.DoBestFit_PrimaryAudiogramConfirmation_Prompt),
                    UITranslator.GetString(ProFitStringKeys.UseAllAvailableMeasurements),
                    true, //allow both sides
                    true  //default to both sides - since pure tone audiogram is binaural
                );
                BinauralConfirmationView.Show(
                    UITranslator.GetString(ProFitStringKeys.InSituMeasurementsAvailable_Header), viewModel, "BinauralDoBestFitDialog");
                // Only the sides the user left checked in the dialog are used for the fitting and
                // best fit.
                if (viewModel.Result == CustomMessageBoxResult.OK)
                    Model.FittingDataManager.UsePrimaryInSituAudiogramInFittingAndBestFit(viewModel.CheckedSides.SupportedSide);
            }

                // Left audiogram
            else if (Model.FittingDataManager.InSituAudiogramManager.CanUserUseInSituAudiogramInFitting(FittingSide.Left))
            {
                // Left in-situ audiogram available - ask if user would like to
                // use this data in fitting.
                if (SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.DoBestFit_LeftAudiogramConfirmation_Prompt),
                    UITranslator.GetString(ProFitStringKeys.InSituMeasurementsAvailable_Header),
                    MessageBoxButtons.OKCancel,
                    CustomMessageBoxIcon.Exclamation) == CustomMessageBoxResult.Yes)
                    Model.FittingDataManager.UsePrimaryInSituAudiogramInFittingAndBestFit(FittingSide.Left);
            }
                // Right audiogram
            else if (Model.FittingDataManager.InSituAudiogramManager.CanUserUseInSituAudiogramInFitting(FittingSide.Right)
               )
            {
                // Right in-situ audiogram available - ask if user would like to
                // use this data in fitting.
                if (SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.DoBestFit_RightAudiogramConfirmation_Prompt),
                    UITranslator.GetString(ProFitStringKeys.InSituMeasurementsAvailable_Header),
                    MessageBoxButtons.OKCancel,
                    CustomMessageBoxIcon.Exclamation) == CustomMessageBoxResult.Yes)
                    Model.FittingDataManager.UsePrimaryInSituAudiogramInFittingAndBestFit(FittingSide.Right);
            }
        }

        public bool IsGraphAutoCenteringSuspended { get; set; }

        #region Preferences support

        /// <summary>
        /// Re-applies the preference to both instruments whenever it changes.
        /// </summary>
        private void GeneralUserPreferences_EnableOneWayMemoryLinkingChanged()
        {
            PushMemoryLinkingStyleUserPreferenceToInstrument(LeftInstrument);
            PushMemoryLinkingStyleUserPreferenceToInstrument(RightInstrument);
        }

        /// <summary>
        /// Does nothing when the instrument has no virtual hearing aid or the aid has no preset
        /// linking feature.
        /// </summary>
        private void PushMemoryLinkingStyleUserPreferenceToInstrument(IFittingInstrument fi)
        {
            var plf = fi.VirtualHearingAid?.GetComponent<IPresetLinkingFeature>();

            if (plf == null)
                return;

            var enableOneWayMemoryLinking = _generalUserPreferences.EnableOneWayMemoryLinking;
            plf.IsOneWayPresetLinkingActive.Position = enableOneWayMemoryLinking;
            // Only presets whose link setting is Enabled are updated; disabled ones keep their
            // current position.
            foreach (var p in plf.FeaturePresets.Where(x => x.IsPresetLinked.Enabled))
                p.IsPresetLinked.Position = enableOneWayMemoryLinking;
        }

        #endregion

        #region Technical toolbox support
        /// <summary>
        /// Keeps one window at a time: while it is open, repeated calls return the same instance,
        /// and after it closes the next call builds a new one.
        /// </summary>
        public TechnicalToolboxWindow GetTechnicalToolboxWindow()
        {
            if (_technicalToolboxWindow == null)
            {
                //Before we create the technical toolbox, schedule the Large Object Heap
                //to be compacted alongside the next GC. Then, force a full first gen and
                //second gen GC and LOH compaction, to discard unneeded LOH artifacts.
                GCSettings.LargeObjectHeapCompactionMode = LargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
                var model = new TechnicalToolboxViewModel(FittingModel);
                _technicalToolboxWindow = new TechnicalToolboxWindow() { DataContext = model };
                _technicalToolboxWindow.Closed += _technicalToolboxWindow_Closed;
            }
            // The window is returned but not shown; the caller decides how to display it.
            return _technicalToolboxWindow;
        }

        /// <summary>
        /// Unhooks itself first so the handler cannot run twice for the same window.
        /// </summary>
        private void _technicalToolboxWindow_Closed(object sender, EventArgs e)
        {
            _technicalToolboxWindow.Closed -= _technicalToolboxWindow_Closed;
            (_technicalToolboxWindow.DataContext as IDisposable)?.Dispose();
            // Clearing the field is what lets GetTechnicalToolboxWindow build a new window on its
            // next call.
            _technicalToolboxWindow = null;
            //After the technical toolbox is closed, schedule the Large Object Heap
            //to be compacted alongside the next GC. Then, force a full first gen and
            //second gen GC and LOH compaction, to discard unneeded LOH artifacts.
            GCSettings.LargeObjectHeapCompactionMode = LargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        #endregion Technical toolbox support
    }
}
