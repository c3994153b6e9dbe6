/*
 * Keeps the state of one hearing-aid fitting session and exposes it as IFittingModel: a left and a
 * right SideContext and a BinauralContext built over FittingDataManager's instrument pair. It
 * tracks which side the user works on and which preset is current, and routes side and preset
 * changes through the shared SwitchMediatorBuilder. It also answers feature-support queries and
 * writes the fitting back into an office-system session. The private constructor subscribes to
 * cloud preset events. Initialize must then run before most members are used, because it creates
 * the contexts, picks SupportedSide and CurrentContext, and assigns FittingDataManager. Dispose
 * tears the contexts down and removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Resources;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.PresetMovement;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC.Controllers;
using ProFit.Application.MVC.ModelHelpers;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Shared.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Shared.Framework.MVVM;

namespace ProFit.Application.MVC
{
    [Export(typeof(IFittingModel))]
    public sealed class FittingModel : IDisposable, IFittingModel
    {
        /// <summary>
        /// Backing field for CurrentSide. The setter's guards read it and it is written last, so
        /// the alignment checks see the side being left rather than the requested one.
        /// </summary>
        private FittingSide _currentSide;

        /// <summary>
        /// Set at the start of Initialize. DataService_PatientCustomPresetsChanged checks it, so
        /// cloud notifications that arrive before the contexts exist are ignored.
        /// </summary>
        internal bool Initialized;

        /// <summary>
        /// Starts as an empty pair and is replaced in Initialize by a real left/right pair.
        /// LeftContext and RightContext read from whatever pair is held here.
        /// </summary>
        public IReadOnlyPair<SideContext> SideContexts { get; private set; } = new Pair<SideContext>();

        /// <summary>
        /// Creates the target-preferences facade at once so the medium-level handler is attached
        /// for the model's whole life. It then hooks the cloud preset-unload event and, only when a
        /// cloud data service exists, the patient custom-preset event. Dispose removes both hooks.
        /// </summary>
        private FittingModel()
        {
            MonitorTargetPreferences();

            AppController.Instance.CloudPresetsManager.CustomPresetUnloadedFromCurrentInstrument += CloudPresetsManagerOnCustomPresetUnloadedFromCurrentInstrument;

            if (AppController.Instance.CloudServiceManager?.DataService != null)
            {
                AppController.Instance.CloudServiceManager.DataService.PatientCustomPresetsChanged += DataService_PatientCustomPresetsChanged;
            }
        }

        #region Events

        #region Disposed

        /// <summary>
        /// True only while Dispose is running. It is reset in the finally block.
        /// </summary>
        public bool Disposing { get; private set; }

        public event EventHandler Disposed;

        private void OnDisposed()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Returns at once if a dispose is in progress or finished, so a repeated or re-entrant
        /// call from a Disposed handler does nothing. The finally block marks the model disposed
        /// even when a step throws, so a failed dispose is not attempted again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Disposing || IsDisposed)
                    return;

                Disposing = true;

                // The builder is a process-wide singleton, so switch mediators created for this
                // fitting would stay in it unless they are cleared here.
                SwitchMediatorBuilder.Instance.ClearSideSwitchMediators();
                SwitchMediatorBuilder.Instance.ClearPresetSwitchMediators();

                // Only contexts that became valid are uninitialized. A side that never loaded an
                // instrument is skipped.
                if (LeftContext != null && LeftContext.IsValidContext)
                {
                    LeftContext.UninitializeSideContext();
                }
                if (RightContext != null && RightContext.IsValidContext)
                {
                    RightContext.UninitializeSideContext();
                }
                if (FittingDataManager != null)
                {
                    // The manager is nulled after disposal, so FittingInstruments and its derived
                    // views return null from here on.
                    FittingDataManager.Dispose();
                    FittingDataManager = null;
                }

                if (_TargetPrefs != null)
                {
                    _TargetPrefs.TargetLevelMediumChanged -= TargetPrefs_TargetLevelMediumChanged;
                }

                FittingCondition = null;

                _lastAutoCenterResult = null;

                AppController.Instance.CloudPresetsManager.CustomPresetUnloadedFromCurrentInstrument -= CloudPresetsManagerOnCustomPresetUnloadedFromCurrentInstrument;

                if (AppController.Instance.CloudServiceManager?.DataService != null)
                {
                    AppController.Instance.CloudServiceManager.DataService.PatientCustomPresetsChanged -= DataService_PatientCustomPresetsChanged;
                }

                // Raised inside the try block, so Disposed handlers still see Disposing as true
                // and IsDisposed as false.
                OnDisposed();
            }
            finally
            {
                Disposing = false;
                IsDisposed = true;
            }
        }
        #endregion

        #region SideChanged

        /// <summary>
        /// Subscribers are stored through WeakMulticastDelegate rather than a plain event field. It
        /// is invoked at the end of every completed CurrentSide change, with null event args.
        /// </summary>
        private WeakMulticastDelegate<EventHandler> _sideChanged;

        [WeakEvent("_sideChanged")]
        public event EventHandler SideChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _sideChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _sideChanged, value);
            }
        }

        /// <summary>
        /// Raised before presets and the current context are switched, with the side about to
        /// become current. Handlers can still read the old CurrentSide here.
        /// </summary>
        public event EventHandler<SideEventArgs> SideChanging;

        #endregion

        #endregion

        #region Side (Left/Right/Binaural)

        /// <summary>
        /// Null until Initialize assigns FittingDataManager and again after Dispose. The two views
        /// below then return null as well.
        /// </summary>
        public IReadOnlyPair<IFittingInstrument> FittingInstruments => FittingDataManager?.Instruments;

        public IReadOnlyPair<IFittingInstrument> SupportedFittingInstruments => FittingInstruments?.ViewFrom(SupportedSide);

        public IReadOnlyPair<IFittingInstrument> CurrentFittingInstruments => FittingInstruments?.ViewFrom(CurrentSide);

        /// <summary>
        /// Comes from the loaded office-system session when there is one, otherwise from a new
        /// Guid. SynchronizeOfficeSystemFitting replaces it briefly while it writes a snapshot.
        /// </summary>
        public Guid FittingId { get; set; }

        public FittingDataManager FittingDataManager { get; private set; }

        public PatientAgeGroup PediatricGroup { get; internal set; }

        /// <summary>
        /// Set to Fit in Initialize and lowered there for new fittings. UpdateFittingProgress
        /// raises the instruments' own progress values rather than this property.
        /// </summary>
        public FittingProgress FittingProgress { get; private set; }

        /// <summary>
        /// Must run once, before any side, preset or feature member is used. It builds all three
        /// contexts and restores data carried by the fitting conditions. It then chooses the
        /// current context, SupportedSide, the cloud flags and the CROS side, and imports session
        /// notes and REM images. Last it sets FittingId, CurrentSide and FittingProgress.
        /// </summary>
        internal void Initialize(BinauralFittingCondition fittingCondition, FittingDataManager fittingDataManager)
        {
            Initialized = true;
            FittingCondition = fittingCondition;
            FittingDataManager = fittingDataManager;

            // The contexts, the binaural context and the cross-side hearing-aid links are all
            // created inside one binaural event transaction. Disposing the transaction at the end
            // of the using block closes it only after everything is in place.
            using (FittingDataManager.CreateBinauralEventTransaction())
            {
                SideContexts = new Pair<SideContext>(new LeftContext(this), new RightContext(this));

                BinauralContext = new BinauralContext(this);

                ResolveBinauralDependencies();
            }

            // Only the left side's captured real-time data is read. A copy of it is assigned, not
            // the condition's own collection.
            var realTimeCaptureCollection = fittingCondition.GetCapturedRealTimeData(Side.Left);

            if (realTimeCaptureCollection != null)
            {
                FittingDataManager.RealTimeCaptureManager.CompositeDataCollection = realTimeCaptureCollection.Copy();
            }

            // For each side, this is the saved session data of a SwapFitFittingCondition, or null
            // when that side's condition is of another type.
            SwapFitSavedSessionHearingAidData =
                fittingCondition.FittingConditions.Convert(condition => (condition as SwapFitFittingCondition)?.SavedSessionData);

            // The binaural context wins when it is valid. Otherwise the right context is preferred
            // over the left. If neither is valid, CurrentContext stays null and SupportedSide
            // keeps its default, and the CurrentSide assignment later in Initialize then throws.
            if (BinauralContext.IsValidContext)
            {
                CurrentContext = BinauralContext;
                SupportedSide = FittingSide.Binaural;

                _crosTransmitterSide = FittingSide.None;
                _showCrosTransmitterData = false;

                // When the left instrument came from the cloud, both flags come from its cloud
                // information and the connected flag does not depend on a live instrument.
                // Otherwise the right instrument's information is used, and the connected flag
                // also requires IsThereALiveFitting.
                if (FittingInstruments.Left.Source == FittingInstrumentSource.Cloud)
                {
                    IsRemoteFitting = FittingInstruments.Left.CloudInformation.IsRemoteFitting;
                    // Theoretically, we don't allow the line to run if not connected, but in test mode for PatientBase, without this, the unit tests fail. Leave a backup check for Database number.
                    IsCloudConnectedFitting = (FittingInstruments.Left.CloudInformation?.IsPatientConnectedToCurrentUser ?? false);
                }
                else
                {
                    IsRemoteFitting = (FittingInstruments.Right.CloudInformation?.IsRemoteFitting ?? false);
                    // Theoretically, we don't allow the line to run if not connected, but in test mode for PatientBase, without this, the unit tests fail. Leave a backup check for Database number.
                    IsCloudConnectedFitting = IsThereALiveFitting &&
                                              (FittingInstruments.Right.CloudInformation?.IsPatientConnectedToCurrentUser ?? false);
                }

                // The left instrument is checked first, so if both report a CROS transmitter the
                // side recorded is Left.
                if ((FittingInstruments.Left.VirtualHearingAid as IComponentContainer)?.GetComponent<ICrosFeature>()?.CrosDeviceType ==
                    CrosDeviceType.CrosTransmitter)
                {
                    _crosTransmitterSide = FittingSide.Left;
                }
                else if ((FittingInstruments.Right.VirtualHearingAid as IComponentContainer)?.GetComponent<ICrosFeature>()?.CrosDeviceType ==
                         CrosDeviceType.CrosTransmitter)
                {
                    _crosTransmitterSide = FittingSide.Right;
                }

                // The setting is compared to "TRUE" after upper-casing, so "true" and "True" also
                // enable the flag. A missing or empty setting leaves it false. This is only
                // evaluated for binaural fittings.
                string showCrosData = AppConfigSettings.GetAppSettingFromAnywhere("ShowCrosTransmitterData");
                if (!String.IsNullOrEmpty(showCrosData) && showCrosData.ToUpper(CultureInfo.CurrentCulture) == "TRUE")
                {
                    _showCrosTransmitterData = true;
                }
            }
            else
            {
                _crosTransmitterSide = FittingSide.None;

                if (RightContext.IsValidContext)
                {
                    CurrentContext = RightContext;
                    SupportedSide = FittingSide.Right;
                    if (FittingInstruments.Right.CrosDeviceType == CrosDeviceType.CrosTransmitter)
                    {
                        _crosTransmitterSide = FittingSide.Left;
                    }
                    IsRemoteFitting = (FittingInstruments.Right.CloudInformation?.IsRemoteFitting ?? false);
                    // Theoretically, we don't allow the line to run if not connected, but in test mode for PatientBase, without this, the unit tests fail. Leave a backup check for Database number.
                    IsCloudConnectedFitting = IsThereALiveFitting &&
                                              (FittingInstruments.Right.CloudInformation?.IsPatientConnectedToCurrentUser ?? false);
                }
                else if (LeftContext.IsValidContext)
                {
                    CurrentContext = LeftContext;
                    SupportedSide = FittingSide.Left;
                    if (FittingInstruments.Left.CrosDeviceType == CrosDeviceType.CrosTransmitter)
                    {
                        _crosTransmitterSide = FittingSide.Right;
                    }
                    IsRemoteFitting = (FittingInstruments.Left.CloudInformation?.IsRemoteFitting ?? false);
                    // Theoretically, we don't allow the line to run if not connected, but in test mode for PatientBase, without this, the unit tests fail. Leave a backup check for Database number.
                    IsCloudConnectedFitting = IsThereALiveFitting &&
                                              (FittingInstruments.Left.CloudInformation?.IsPatientConnectedToCurrentUser ?? false);
                }
            }

            // For each side, this is the condition when it was loaded from the office system,
            // otherwise null. The session-level data below is taken from the first element the
            // pair yields.
            IPair<LoadedFromOfficeSystemFittingCondition> conditions =
                FittingCondition?.FittingConditions?.Convert(fc => fc as LoadedFromOfficeSystemFittingCondition);

            var condition = conditions?.FirstOrDefault();

            if (condition != null)
            {
                FittingId = condition.FittingId;
                IOfficeSystemFittingSession session = condition.Session;
                // A journal of the SessionNotes subtype is deserialized into SessionNotes and its
                // next-visit topics are refreshed. Otherwise the plain FittingComments text of the
                // condition is kept.
                if (session.Journal?.SubType == OfficeSystemJournalSubType.SessionNotes)
                {
                    SessionNotes = session.Journal.GetData<SessionNotesModel>();
                    SessionNotes.FindNextVisitAndUpdateTopics(session);
                }
                else
                {
                    FittingComments = condition.FittingComments;
                }

                // Every instrument in the pair gets its real-ear measurement data from the same
                // session, not only the side the condition belongs to.
                foreach (IFittingInstrument instrument in FittingInstruments)
                {
                    instrument.AutoRealEarMeasurementDataManager.InitializeRetrieved(session);
                }
            }

            // Restores the stored REM graph and legend images per side. A failure on one side is
            // logged as a warning, and the other side and the rest of Initialize still run.
            foreach (LoadedFromOfficeSystemFittingCondition c in conditions)
            {
                try
                {
                    IFittingInstrument instrument = FittingInstruments[c.Side];

                    (byte[] graphPngFile, byte[] legedPngFile) = c.AutoREMImages;

                    if (instrument != null && (graphPngFile != null || legedPngFile != null))
                    {
                        string graphPngFilePath;
                        string legendPngFilePath;

                        // requireFilesExist is false because the files are about to be written.
                        // Only the target paths are needed.
                        if (instrument.AutoRealEarMeasurementDataManager.TryGetGraphAndLegendPathsForCurrentInstrumentState(
                            out graphPngFilePath,
                            out legendPngFilePath,
                            requireFilesExist: false))
                        {
                            File.WriteAllBytes(graphPngFilePath, graphPngFile);
                            File.WriteAllBytes(legendPngFilePath, legedPngFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(nameof(FittingModel)).Warn("Failed to restore REM images from retrieved session.", ex);
                }
            }

            // A loaded session supplies its own FittingId. Otherwise the Guid is still default,
            // and a new one marks this as a new fitting.
            if (FittingId == default(Guid))
            {
                FittingId = Guid.NewGuid();
            }

            // Goes through the CurrentSide setter, so SideChanging and SideChanged fire and
            // CurrentContext is selected again. GetDefaultSide returns NoneSelected when
            // SupportedSide is not Left, Right or Binaural, and the setter throws
            // ArgumentException for that value.
            CurrentSide = GetDefaultSide();

            FittingProgress = FittingProgress.Fit;

            // Only for fittings not loaded from the office system. Starting from Fit, the model
            // takes the lowest numeric progress reported by any supported instrument. For example,
            // if one side is still at a stage whose value is below Fit, the model adopts that
            // stage.
            if (!conditions.Any())
            {
                SupportedFittingInstruments.ForEach(fi =>
                {
                    IFittingConfigurationFeature fc =
                        fi.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
                    FittingProgress = (FittingProgress)Math.Min((int)fc.FittingProgress, (int)FittingProgress);
                });
            }
        }

        /// <summary>
        /// Links the two hearing-aid controllers for binaural synchronization. This happens only
        /// when both controllers exist and the fitting type is known and allows it. With a null
        /// FittingType, nothing is connected.
        /// </summary>
        private void ResolveBinauralDependencies()
        {
            if (RightContext.MarketedHearingAidController?.HearingAidController != null &&
                LeftContext.MarketedHearingAidController?.HearingAidController != null)
            {
                if (FittingCondition.FittingType != null &&
                    FittingCondition.FittingType.Value.AllowsBinauralSynchronization())
                {
                    BinauralHearingAidConnector.ConnectAllBinauralReferences(LeftContext.MarketedHearingAidController.HearingAidController,
                        RightContext.MarketedHearingAidController.HearingAidController);
                }
            }
        }

        public FittingSide SupportedSide { get; private set; }

        /// <summary>
        /// Maps SupportedSide to the same value for Binaural, Left and Right, and to NoneSelected
        /// for anything else.
        /// </summary>
        private FittingSide GetDefaultSide()
        {
            if (SupportedSide == FittingSide.Binaural)
            {
                return FittingSide.Binaural;
            }
            if (SupportedSide == FittingSide.Left)
            {
                return FittingSide.Left;
            }
            if (SupportedSide == FittingSide.Right)
            {
                return FittingSide.Right;
            }
            return FittingSide.NoneSelected;
        }
        
        public bool IsRemoteFitting { get; private set; }
        /// <summary>
        /// Set in Initialize. DataService_PatientCustomPresetsChanged can later turn it on when the
        /// patient connects during the session.
        /// </summary>
        public bool IsCloudConnectedFitting { get; private set; }

        /// <summary>
        /// True when any instrument has a virtual hearing aid and its cloud information reports a
        /// loaded custom preset. Missing cloud information counts as false.
        /// </summary>
        public bool IsCustomMemoryLoadedIntoAnyInstrument =>
            FittingInstruments.Any(fi => fi.VirtualHearingAid != null && (fi.CloudInformation?.IsCustomPresetLoaded ?? false));

        /// <summary>
        /// None unless Initialize found a CROS transmitter. There is no setter, so it stays fixed
        /// for the session.
        /// </summary>
        private FittingSide _crosTransmitterSide;

        public FittingSide CrosTransmitterSide => _crosTransmitterSide;

        private bool _showCrosTransmitterData;
        public bool ShowCrosTransmitterData => _showCrosTransmitterData;

        /// <summary>
        /// A request is ignored when SupportedSide does not allow the side or when it is already
        /// current. Binaural requests are handed first to a side-switch mediator. When the builder
        /// returns no mediator, they take the generic path below. NoneSelected and any other value
        /// throw ArgumentException.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return _currentSide; }
            set
            {
                switch (value)
                {
                    case FittingSide.Left:
                        if (!(SupportedSide == FittingSide.Binaural || SupportedSide == FittingSide.Left) || CurrentSide == FittingSide.Left)
                        {
                            return;
                        }
                        break;
                    case FittingSide.Right:
                        if (!(SupportedSide == FittingSide.Binaural || SupportedSide == FittingSide.Right) || CurrentSide == FittingSide.Right)
                        {
                            return;
                        }
                        break;
                    case FittingSide.Binaural:
                        if (SupportedSide != FittingSide.Binaural || CurrentSide == FittingSide.Binaural)
                        {
                            return;
                        }

                        // The mediator decides the resulting side and the preset index for each
                        // side. Its _NewSide may differ from Binaural, and the model adopts it as
                        // it stands.
                        SideSwitchMediator sideSwitchMediator = SwitchMediatorBuilder.Instance.CreateSideSwitchMediator(SupportedSide, CurrentSide, FittingSide.Binaural, RightContext, LeftContext);

                        if (sideSwitchMediator != null)
                        {
                            SwitchResult sideswitchResult = sideSwitchMediator.ManageSideSwitch();

                            SideChanging?.Invoke(this, new SideEventArgs(sideswitchResult._NewSide));

                            // RunSync blocks the caller until each asynchronous preset change
                            // finishes, because a property setter cannot await. The right side is
                            // set before the left.
                            AsyncHelper.RunSync(() => RightContext.SetCurrentPresetIndexAsync(sideswitchResult._NewRightPresetIndex));
                            AsyncHelper.RunSync(() => LeftContext.SetCurrentPresetIndexAsync(sideswitchResult._NewLeftPresetIndex));

                            _currentSide = sideswitchResult._NewSide;
                            SetCurrentContext();

                            _sideChanged?.Invoke(this, null);
                            return;
                        }

                        break;

                    default:
                        throw new ArgumentException("Invalid CurrentSide value: " + value);
                }


                // Generic path. Listeners are told about the switch before any preset is aligned.
                SideChanging?.Invoke(this, new SideEventArgs(value));

                bool shouldSwitchToRightMemory = false;

                if (value == FittingSide.Binaural)
                {
                    // The binaural preset comes from the right context when no side was selected
                    // yet, otherwise from the context being left.
                    BinauralContext.SetCurrentPresetIndexAsync(_currentSide == FittingSide.NoneSelected ? RightContext.CurrentPresetIndex : CurrentContext.CurrentPresetIndex)
                        .AwaitSynchronously();
                }

                // Coming from Right on preset 3 to Binaural: if the left context has preset 3 it
                // is moved there. If it does not, both sides are reset to preset 0 below.
                if (value == FittingSide.Binaural && _currentSide == FittingSide.Right)
                {
                    if (!LeftContext.ContainsPresetIndex(RightContext.CurrentPresetIndex))
                    {
                        shouldSwitchToRightMemory = true;
                    }
                    else
                    {
                        LeftContext.SetCurrentPresetIndexAsync(RightContext.CurrentPresetIndex).AwaitSynchronously();
                    }
                }

                // Same alignment when coming from Left. The right side follows the left preset, or
                // both fall back to preset 0 if the right side lacks it.
                if (value == FittingSide.Binaural && _currentSide == FittingSide.Left)
                {
                    if (!RightContext.ContainsPresetIndex(LeftContext.CurrentPresetIndex))
                    {
                        shouldSwitchToRightMemory = true;
                    }
                    else
                    {
                        RightContext.SetCurrentPresetIndexAsync(LeftContext.CurrentPresetIndex).AwaitSynchronously();
                    }
                }

                if (shouldSwitchToRightMemory)
                {
                    RightContext.SetCurrentPresetIndexAsync(0).AwaitSynchronously();
                    LeftContext.SetCurrentPresetIndexAsync(0).AwaitSynchronously();
                }

                // Assigned only after the alignment, because the checks above compare against the
                // side being left.
                _currentSide = value;
                BasicLogManager.GetLogger(typeof(FittingModel)).Info(String.Format(CultureInfo.InvariantCulture, "Switching Sides: Current Side is now {0}", _currentSide));
                // CurrentContext must follow the new side before SideChanged fires, so handlers
                // read the matching context.
                SetCurrentContext();

                _sideChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// With createIfNotValid true, the context itself must be valid. With false, only
        /// SupportedSide is consulted. Side values other than Left and Right give false.
        /// </summary>
        public bool IsSideValid(Side side, bool createIfNotValid)
        {
            switch (side)
            {
                case Side.Left:
                    return createIfNotValid ? LeftContext?.IsValidContext == true : SupportedSide == FittingSide.Binaural || SupportedSide == FittingSide.Left;
                case Side.Right:
                    return createIfNotValid ? RightContext?.IsValidContext == true : SupportedSide == FittingSide.Binaural || SupportedSide == FittingSide.Right;
            }
            return false;
        }

        public bool IsSideValid(Side side)
        {
            return IsSideValid(side, true);
        }

        /// <summary>
        /// Plain flag. This class only stores it and never reads it.
        /// </summary>
        private bool _LockCurrentSideOnInstrumentConnect = false;
        public bool LockCurrentSideOnInstrumentConnect
        {
            get
            {
                return _LockCurrentSideOnInstrumentConnect;
            }
            set
            {
                _LockCurrentSideOnInstrumentConnect = value;
            }
        }

        #endregion

        #region Context/Contexts

        public SideContext LeftContext => SideContexts.Left;

        public SideContext RightContext => SideContexts.Right;

        public BinauralContext BinauralContext { get; private set; }

        public IFittingContext CurrentContext { get; private set; }

        /// <summary>
        /// Values other than Left, Right and Binaural leave CurrentContext unchanged.
        /// </summary>
        private void SetCurrentContext()
        {
            switch (CurrentSide)
            {
                case FittingSide.Left:
                    CurrentContext = LeftContext;
                    break;
                case FittingSide.Right:
                    CurrentContext = RightContext;
                    break;
                case FittingSide.Binaural:
                    CurrentContext = BinauralContext;
                    break;
            }
        }

        #endregion

        #region SwitchMediators

        /// <summary>
        /// Exposes the shared singleton, so mediators cleared in Dispose are the same ones reached
        /// through this property.
        /// </summary>
        public SwitchMediatorBuilder SwitchMediatorBuilder { get { return SwitchMediatorBuilder.Instance; } }

        #endregion

        #region FittingComments and SessionNotes

        /// <summary>
        /// Unrecoverable serialization/deserialization artifact from Prefit with no way to edit in-app.
        /// </summary>
        public string FittingComments { get; private set; }

        public SessionNotesModel SessionNotes { get; set; }

        #endregion

        #region Context Specific
        /// <summary>
        /// Reads the current context directly, so it needs Initialize to have set one. A null
        /// CurrentContext would throw NullReferenceException.
        /// </summary>
        public bool IsValidContext { get { return CurrentContext.IsValidContext; } }

        internal BinauralFittingCondition FittingCondition { get; private set; }

        /// <summary>
        /// Returns NotLoaded when the side's context is missing or invalid, so callers can compare
        /// sources without a separate validity check.
        /// </summary>
        public FittingInstrumentSource GetContextInitializeCondition(FittingSide side) => (SideContexts[side]?.IsValidContext == true) ? SideContexts[side].ContextInitializeInstrumentSource : FittingInstrumentSource.NotLoaded;
        #endregion

        /// <summary>
        /// True when any single side within SupportedSide was initialized from a live instrument.
        /// </summary>
        public bool IsThereALiveFitting => IsAnySupportedSide(FittingInstrumentSource.Live);

        /// <summary>
        /// A side counts as simulated when it has a virtual hearing aid whose source is neither
        /// live nor cloud. A side without a hearing aid is not simulated.
        /// </summary>
        public bool IsSideSimulated(Side side)
        {
            return FittingInstruments[side].VirtualHearingAid != null && !FittingInstruments[side].Source.IsLiveOrCloud();
        }

        /// <summary>
        /// Binaural expands to Left and Right. Each single side's initialization source is tested
        /// against the given list, and the first match returns true.
        /// </summary>
        public bool IsAnySupportedSide(params FittingInstrumentSource[] fittingInstrumentSources)
        {
            return SupportedSide.GetSingleSideIterator().Any(side => fittingInstrumentSources.Contains(GetContextInitializeCondition(side)));
        }

        /// <summary>
        /// Accepts only a single side. Binaural, None or NoneSelected throw ArgumentException
        /// before any lookup.
        /// </summary>
        public IVirtualHearingAid GetHostVirtualHearingAid(FittingSide side)
        {
            if (!side.IsSingleSide())
            {
                throw new ArgumentException(FormattableString.Invariant($"{nameof(GetHostVirtualHearingAid)} -- Invalid Side"));
            }

            return GetHostVirtualHearingAid(side.ToSide());
        }

        public IVirtualHearingAid GetHostVirtualHearingAid(Side side)
        {
            return SideContexts[side]?.VirtualHearingAid;
        }

        public IFittingInstrument LeftFittingInstrument => FittingInstruments?.Left;

        public IFittingInstrument RightFittingInstrument => FittingInstruments?.Right;

        public IReadOnlyPair<ISavedSessionHearingAidData> SwapFitSavedSessionHearingAidData { get; private set; }


        /// <summary>
        /// Lazily yields the virtual hearing aid of each valid context, so an unloaded side
        /// contributes nothing.
        /// </summary>
        private IEnumerable<IVirtualHearingAid> GetValidInstruments()
        {
            foreach (var sideContext in SideContexts)
            {
                if (sideContext?.IsValidContext == true)
                {
                    yield return sideContext.VirtualHearingAid;
                }
            }
        }
        /// <summary>
        /// True only when both contexts are valid and both contain the index. A monaural fitting
        /// always gives false.
        /// </summary>
        public bool GetIsPresetIndexValidForBothSides(Int32 memoryIndex)
        {
            return LeftContext.IsValidContext && RightContext.IsValidContext &&
                    LeftContext.ContainsPresetIndex(memoryIndex) &&
                    RightContext.ContainsPresetIndex(memoryIndex);
        }

        #region Memory Events

        #region CurrentMemoryEnvironmentChanged

        private WeakMulticastDelegate<EventHandler> _CurrentMemoryEnvironmentChanged;

        /// <summary>
        /// Nothing in this class calls this. Other code uses it to notify subscribers.
        /// </summary>
        public void OnCurrentMemoryEnvironmentChanged()
        {
            _CurrentMemoryEnvironmentChanged?.Invoke(this, EventArgs.Empty);
        }

        [WeakEvent("_CurrentMemoryEnvironmentChanged")]
        public event EventHandler CurrentMemoryEnvironmentChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _CurrentMemoryEnvironmentChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _CurrentMemoryEnvironmentChanged, value);
            }
        }

        #endregion

        #region PresetChanged
        public delegate void MemoryChangedEventHandler(int memoryIndex, FittingSide side);

        private WeakMulticastDelegate<MemoryChangedEventHandler> _PresetChanged;

        [WeakEvent("_PresetChanged")]
        public event MemoryChangedEventHandler PresetChanged
        {
            add
            {
                WeakMulticastDelegate<MemoryChangedEventHandler>.Add(ref _PresetChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<MemoryChangedEventHandler>.Remove(ref _PresetChanged, value);
            }
        }

        /// <summary>
        /// The model never raises this itself. Callers pass the preset index and side that changed.
        /// </summary>
        public void FirePresetChanged(int memoryIndex, FittingSide side)
        {
            _PresetChanged?.Invoke(memoryIndex, side);
        }
        #endregion
        #endregion

        public async Task SetCurrentPresetIndexAsync(int presetIndex)
        {
            // Kind of like a pass-thru for the CurrentContext's own method.

            await CurrentContext.SetCurrentPresetIndexAsync(presetIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// A NoneSelected side becomes SupportedSide. A Binaural request is narrowed to the only
        /// side that has the preset: preset 4 existing only on the left makes the request Left. A
        /// mediator, when the builder creates one, then decides the final side and the per-side
        /// indices. When both sides share the preset in a binaural fitting, the binaural context is
        /// set and CurrentSide is left alone.
        /// </summary>
        public async Task SetCurrentPresetIndexWithMediationAsync(FittingSide side, int presetIndex)
        {
            if (side == FittingSide.NoneSelected)
            {
                side = SupportedSide;
            }

            if (side == FittingSide.Binaural)
            {
                if (LeftContext.ContainsPresetIndex(presetIndex) && !RightContext.ContainsPresetIndex(presetIndex))
                {
                    side = FittingSide.Left;
                }
                else if (!LeftContext.ContainsPresetIndex(presetIndex) && RightContext.ContainsPresetIndex(presetIndex))
                {
                    side = FittingSide.Right;
                }
            }

            PresetSwitchMediator presetMediator = SwitchMediatorBuilder.Instance.CreatePresetSwitchMediator(
                SupportedSide,
                CurrentSide, side,
                presetIndex,
                RightContext,
                LeftContext);

            if (presetMediator != null)
            {
                SwitchResult presetSwitchResult = presetMediator.ManagePresetSwitch();
                // Handle Binaural Memory Incorporates where the opposite side is cloned
                if ((SupportedSide == FittingSide.Binaural) && LeftContext.ContainsPresetIndex(presetIndex) && RightContext.ContainsPresetIndex(presetIndex) &&
                    (presetSwitchResult._NewSide == FittingSide.Binaural))
                {
                    await BinauralContext.SetCurrentPresetIndexAsync(presetIndex).ConfigureAwait(false);
                    return;
                }

                // The CurrentSide setter may itself move presets, for example resetting them to 0.
                // The per-side assignments that follow overwrite this with the mediator's indices.
                CurrentSide = presetSwitchResult._NewSide;

                // Only sides within SupportedSide are updated, so a monaural fitting never touches
                // the unloaded context.
                if (SupportedSide.IsSideIncluded(FittingSide.Left))
                {
                    await LeftContext.SetCurrentPresetIndexAsync(presetSwitchResult._NewLeftPresetIndex).ConfigureAwait(false);
                }

                if (SupportedSide.IsSideIncluded(FittingSide.Right))
                {
                    await RightContext.SetCurrentPresetIndexAsync(presetSwitchResult._NewRightPresetIndex).ConfigureAwait(false);
                }
            }
            else
            {
                // Handle Binaural Memory Incorporates where the opposite side is cloned
                if ((SupportedSide == FittingSide.Binaural) && LeftContext.ContainsPresetIndex(presetIndex) && RightContext.ContainsPresetIndex(presetIndex))
                {
                    await BinauralContext.SetCurrentPresetIndexAsync(presetIndex).ConfigureAwait(false);
                    return;
                }

                // Without a mediator, the context is chosen by side.ForceMonaural(Side.Right). If
                // that context lacks the preset, nothing changes and CurrentSide stays as it was.
                SideContext context = this.SideContexts[side.ForceMonaural(Side.Right)];
                if (context.ContainsPresetIndex(presetIndex))
                {
                    await context.SetCurrentPresetIndexAsync(presetIndex).ConfigureAwait(false);
                    CurrentSide = side;
                }
            }
        }

        #region CurrentMemoryEnabledChanged

        private WeakMulticastDelegate<EventHandler> _CurrentPresetEnabledChanged;

        [WeakEvent("_CurrentPresetEnabledChanged")]
        public event EventHandler CurrentPresetEnabledChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _CurrentPresetEnabledChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _CurrentPresetEnabledChanged, value);
            }
        }


        /// <summary>
        /// Both values come from CurrentContext, so they follow the side selected last.
        /// </summary>
        public bool IsCurrentPresetEnabled => CurrentContext.IsCurrentPresetEnabled;

        public int CurrentPresetIndex => CurrentContext.CurrentPresetIndex;

        public void FireCurrentPresetEnabledChanged(object sender, EventArgs e)
        {
            _CurrentPresetEnabledChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// True when any supported side's hearing aid offers exactly one product preset. It reads
        /// VirtualHearingAid of each supported side without a null check.
        /// </summary>
        public bool IsSingleMemoryDeviceInFitting
        {
            get
            {
                return SideContexts.Any(
                    x =>
                        SupportedSide.IsSideIncluded(x.Side) && x.VirtualHearingAid.PresetConfiguration.ProductPresets.Count == 1);
            }
        }

        #endregion


        #region ChangeHAT

        public event EventHandler<ChangeHATEventArgs> ChangeHAT;

        public void OnChangeHAT(bool changeHAT)
        {
            ChangeHAT?.Invoke(this, new ChangeHATEventArgs(changeHAT));
        }

        /// <summary>
        /// Plain flag stored for callers. OnChangeHAT does not update it.
        /// </summary>
        public bool IsInHAT { get; set; }

        #endregion

        /// <summary>
        /// Does nothing for a missing hearing aid or a simulated side. Test mode is exited only
        /// when the instrument can communicate live and its configuration feature reports test
        /// mode.
        /// </summary>
        private async Task RefreshExitTestModeAsync(Side side, IVirtualHearingAid vha)
        {
            if (vha == null || IsSideSimulated(side))
            {
                // don't need to call ExitTestModeAsync
                return;
            }

            if (FittingInstruments[side].CanCommunicateWithLiveInstrument && vha.GetComponent<IFittingConfigurationFeature>().IsInTestMode())
            {
                await FittingInstruments[side].BestFitter.ExitTestModeDuringReadAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Invalid sides return quietly. Otherwise the host hearing aid of that side is passed to
        /// the private overload.
        /// </summary>
        public async Task RefreshExitTestModeAsync(Side side)
        {
            if (!IsSideValid(side))
            {
                return;
            }

            await RefreshExitTestModeAsync(side, GetHostVirtualHearingAid(side)).ConfigureAwait(false);
        }

        #region ExperienceManager

        /// <summary>
        /// The handler shows the text and returns whether the user agreed to apply the best fit.
        /// </summary>
        internal delegate bool ExperienceLevelChangePromptHandler(string description);

        internal event ExperienceLevelChangePromptHandler ExperienceLevelChangePrompt;

        /// <summary>
        /// Returns true without prompting for NeverPrompt, for the two Reset modes, and when no
        /// side is given. Otherwise it gathers one message per single side and, if any is shown,
        /// returns the prompt handler's answer. With no subscriber the null result compares unequal
        /// to true, so the answer is false.
        /// </summary>
        public bool PromptForExperienceLevelModificationIfApplicable
        (FittingSide side, BestFitMode bestFitMode, BestFitPromptConditions promptConditions)
        {
            if (promptConditions == BestFitPromptConditions.NeverPrompt)
            {
                return true;
            }
            if (bestFitMode == BestFitMode.Reset || bestFitMode == BestFitMode.Reset_BBA)
            {
                return true;
            }
            if (side == FittingSide.None || side == FittingSide.NoneSelected)
            {
                return true;
            }

            Pair<string> sideMessage = new Pair<string>();
            foreach (Side sideOrBinaural in side.GetSingleDormerex2SideIterator())
            {
                string description = GetExperienceLevelChangeSideMessage(sideOrBinaural, bestFitMode, promptConditions);
                sideMessage[sideOrBinaural] = description;
            }

            // When sideMessage.SupportedSide is None, there is nothing to show and the best fit
            // proceeds.
            if (sideMessage.SupportedSide != FittingSide.None)
            {
                StringBuilder msgSB = new StringBuilder();

                msgSB.AppendLine(UITranslator.GetString(ProFitStringKeys.BestFitWillApplyLoudnessConsistencyUsing));

                // The text is printed once under "Both" only for a binaural pair whose two texts
                // match ordinally. Otherwise each non-blank side gets its own labelled line, right
                // before left.
                if (sideMessage.SupportedSide == FittingSide.Binaural && sideMessage.Right.Equals(sideMessage.Left, StringComparison.Ordinal))
                {
                    msgSB.AppendLine();
                    msgSB.Append(UITranslator.GetString(ProFitStringKeys.Both));
                    msgSB.Append(": ");
                    msgSB.AppendLine(sideMessage[FittingSide.Right]);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(sideMessage.Right))
                    {
                        msgSB.AppendLine();
                        msgSB.Append(UITranslator.GetString(ProFitStringKeys.Right));
                        msgSB.Append(": ");
                        msgSB.AppendLine(sideMessage[FittingSide.Right]);
                    }

                    if (!string.IsNullOrWhiteSpace(sideMessage.Left))
                    {
                        msgSB.AppendLine();
                        msgSB.Append(UITranslator.GetString(ProFitStringKeys.Left));
                        msgSB.Append(": ");
                        msgSB.AppendLine(sideMessage[FittingSide.Left]);
                    }
                }

                bool shouldApply = ExperienceLevelChangePrompt?.Invoke(msgSB.ToString()) == true;
                return shouldApply;
            }

            return true;
        }

        /// <summary>
        /// Returns null when no notice applies. In manual mode with ManualSwitch requested and the
        /// experience manager enabled, an Initial or DataLogUpdate fit notes the user default level
        /// when the device's level differs. In automatic mode with AutomaticSwitch requested, it
        /// notes either the default level or that the manager is disabled. It assumes the side has
        /// a hearing aid with a gain acclimation feature.
        /// </summary>
        private String GetExperienceLevelChangeSideMessage(Side side, BestFitMode bestFitMode, BestFitPromptConditions promptConditions)
        {
            IFittingInstrument fittingInstrument = FittingInstruments[side];

            var userPrefs = new TargetAccessUserPreferencesFacade();
            GainExperience userDefaultLevel = userPrefs.DefaultExperienceManagerLevel;

            IGainAcclimationFeature acclimationFeature = fittingInstrument.VirtualHearingAid.GetComponent<IGainAcclimationFeature>();
            GainExperience currentDeviceLevel = acclimationFeature.ManualGainAcclimation.ExperienceLevel.Position;

            if (!acclimationFeature.IsInAutomaticMode
                && promptConditions.HasFlag(BestFitPromptConditions.ManualSwitch)
                && userPrefs.IsExperienceManagerEnabled)
            {
                if (bestFitMode == BestFitMode.Initial
                    || bestFitMode == BestFitMode.DataLogUpdate)
                {
                    if (currentDeviceLevel != userDefaultLevel)
                    {
                        return String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.DefaultExperienceManagerLevelCurrentlySet), GetExperienceLevelString(userDefaultLevel));
                    }
                }
            }

            if (acclimationFeature.IsInAutomaticMode
                && promptConditions.HasFlag(BestFitPromptConditions.AutomaticSwitch))
            {
                // The BinauralContext cannot have sides that disagree with each other, but our message should note there is a pre-existing issue
                return userPrefs.IsExperienceManagerEnabled
                           ? $"{UITranslator.GetString(ProFitStringKeys.AutomaticGainAcclimation)}  {String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.DefaultExperienceManagerLevelCurrentlySet), GetExperienceLevelString(userDefaultLevel))}"
                           : $"{UITranslator.GetString(ProFitStringKeys.AutomaticGainAcclimation)}  {UITranslator.GetString(ProFitStringKeys.ExperienceManagerIsDisabledInUserPreferences)}";
            }

            return null;
        }

        /// <summary>
        /// Any GainExperience value other than the three handled ones throws ArgumentException.
        /// </summary>
        private String GetExperienceLevelString(GainExperience level)
        {
            if (level == GainExperience.Novice)
            {
                return UITranslator.GetString(ProFitStringKeys.Experienced);
            }
            if (level == GainExperience.Familiar)
            {
                return UITranslator.GetString(ProFitStringKeys.Familiar);
            }
            if (level == GainExperience.Experienced)
            {
                return UITranslator.GetString(ProFitStringKeys.AboveMild);
            }
            throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Translation of experience level {0} is not supported yet.", level));
        }

        #endregion

        #region GainAcclimation Target Audio Streaming Targets

        /// <summary>
        /// Applies only to Initial and DataLogUpdate fits, and only when every instrument on the
        /// side is on its star-normal preset and has streaming controls. The preference
        /// short-circuits the check. Only when automatic matching is off is a Yes/No box shown,
        /// synchronously on the WPF dispatcher, and Yes means true.
        /// </summary>
        public bool ShouldTargetMatchAudioStreamingWithUserPrompt(FittingSide side, BestFitMode bestFitMode)
        {
            if ((bestFitMode == BestFitMode.Initial) || (bestFitMode == BestFitMode.DataLogUpdate))
            {
                if (FittingInstruments.ViewFrom(side).All(fi => fi.CurrentPresetIndex == PresetUtils.GetStarNormalPresetIndex(fi.VirtualHearingAid) && (fi.GetMecoControls(MecoModelInputSource.Streaming) != null)))
                {
                    return _TargetPrefs.AutomaticallyTargetMatchStreamedResponses ||
                           System.Windows.Application.Current.Dispatcher.Invoke(
                               () =>
                                   SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.TargetMatchAudioStreamManual), "", MessageBoxButtons.YesNo,
                                       CustomMessageBoxIcon.Checkmark) == MessageBoxResult.Yes.ToString());
                }
            }

            return false;
        }


        #endregion

        #region Copy
        /// <summary>
        /// RunCopy takes the destination first. This copies the right instrument's current preset
        /// into the left, and CopyLeftToRight does the reverse.
        /// </summary>
        internal void CopyRightToLeft()
        {
            RunCopy(LeftContext.VirtualHearingAid, RightContext.VirtualHearingAid, RightContext.CurrentPresetIndex);
        }

        internal void CopyLeftToRight()
        {
            RunCopy(RightContext.VirtualHearingAid, LeftContext.VirtualHearingAid, LeftContext.CurrentPresetIndex);
        }

        /// <summary>
        /// Asks the left hearing aid's preset movement service to validate a copy with the right
        /// one. A missing service or a missing hearing aid gives false, and the returned message
        /// key is not used.
        /// </summary>
        private bool CanCopy(IVirtualHearingAid leftVha, IVirtualHearingAid rightVha)
        {
            if (leftVha == null || rightVha == null)
            {
                return false;
            }

            PRINOZO.Resources.DORMEREX2StringKeys stringKey = default;
            return leftVha.GetComponent<IPresetMovementService>()?.ValidateBeforeCrossDeviceCopy(rightVha, out stringKey) == true;
        }

        /// <summary>
        /// Returns silently when either hearing aid is missing. It assumes the destination has a
        /// preset movement service.
        /// </summary>
        private void RunCopy(IVirtualHearingAid destinationVha, IVirtualHearingAid sourceVha, int presetIndex)
        {
            if (destinationVha == null || sourceVha == null)
            {
                return;
            }

            destinationVha.GetComponent<IPresetMovementService>().CopyFromExternalDevice(sourceVha, presetIndex);
        }
        #endregion

        #region TargetPreferences
        /// <summary>
        /// Reading the property is enough to create the facade and attach its handler.
        /// </summary>
        private void MonitorTargetPreferences()
        {
            _ = TargetUserPreferences;
        }
        private TargetTabUserPreferencesFacade _TargetPrefs;
        /// <summary>
        /// The facade is created once, on first read. Because the handler is attached only at
        /// creation, repeated reads do not subscribe twice.
        /// </summary>
        public TargetTabUserPreferencesFacade TargetUserPreferences => _TargetPrefs ?? (_TargetPrefs = new TargetTabUserPreferencesFacade()).Using(p => p.TargetLevelMediumChanged += TargetPrefs_TargetLevelMediumChanged);

        /// <summary>
        /// Calibration for every side is dropped whenever the medium target level changes.
        /// </summary>
        private void TargetPrefs_TargetLevelMediumChanged()
        {
            _speechMappingSoundCalibrationData.Clear();
        }
        #endregion

        #region AutoCenter

        /// <summary>
        /// Holds the last computed strategy for GetLatestAutoCenterStrategy. Dispose clears it.
        /// </summary>
        private AutoCenterStrategyBase _lastAutoCenterResult;

        /// <summary>
        /// Each call recalculates through FittingDataManager and replaces the stored result.
        /// </summary>
        public AutoCenterStrategyBase CalculateAutoCenterStrategy<T>(Func<MecoModelInputSource> getModelInput)
            where T : IModelSpectrums
        {
            _lastAutoCenterResult = FittingDataManager.CalculateAutoCenter<T>(getModelInput);
            return _lastAutoCenterResult;
        }

        // SubjectiveTuning will call this to animate its' slider, rather than recreating the previous instance of AutoCenterStrategyBase, which could be a
        // heavy load when fitting to a real instrument. The animation for the slider in FittingModule depends on the sessionStrategystate when the tuning
        // screen was last opened, and some more logic depending on what happened when the screen closed.

        public AutoCenterStrategyBase GetLatestAutoCenterStrategy() => _lastAutoCenterResult;

        #endregion

        #region SpeechMapping

        /// <summary>
        /// Keys are limited to Left and Right by the get and set methods below. A stored null value
        /// reads back as uncalibrated.
        /// </summary>
        private readonly Dictionary<FittingSide, Dictionary<int, float>> _speechMappingSoundCalibrationData = new Dictionary<FittingSide, Dictionary<int, float>>(3);

        /// <summary>
        /// Throws for any side other than Left or Right, and returns null when nothing was stored
        /// for the side.
        /// </summary>
        public Dictionary<int, float> GetSpeechMappingSoundCalibrationData(FittingSide side)
        {
            //Only right or left side are allowed to create
            if (side != FittingSide.Right && side != FittingSide.Left)
            {
                throw new Exception("Right or left side is only allowed to GetSpeechMappingSoundCalibrationData");
            }

            Dictionary<int, float> calibrationData;
            if (_speechMappingSoundCalibrationData.TryGetValue(side, out calibrationData))
            {
                return calibrationData;
            }
            return null;
        }

        /// <summary>
        /// Adds each single side of SupportedSide that has calibration data to a SideHelper and
        /// returns the combined side. For example, in a binaural fitting where only Right is
        /// calibrated, the result is Right.
        /// </summary>
        public FittingSide GetSpeechMappingCalibratedSide()
        {
            var sideHelper = new SideHelper();
            foreach (FittingSide fittingSide in new SideHelper(SupportedSide).SingleSideIterator)
            {
                if (GetSpeechMappingSoundCalibrationData(fittingSide) != null)
                {
                    sideHelper.Add(fittingSide);
                }
            }
            return sideHelper.Side;
        }

        /// <summary>
        /// Only Left and Right are accepted. An existing entry is overwritten and a new one is
        /// added.
        /// </summary>
        public void SetSpeechMappingSoundCalibrationData(FittingSide side, Dictionary<int, float> calibrationData)
        {
            //Only right or left side are allowed to create
            if (side != FittingSide.Right && side != FittingSide.Left)
            {
                throw new Exception("Right or left side is only allowed to SetSpeechMappingSoundCalibrationData");
            }

            if (_speechMappingSoundCalibrationData.ContainsKey(side))
            {
                _speechMappingSoundCalibrationData[side] = calibrationData;
                return;
            }
            _speechMappingSoundCalibrationData.Add(side, calibrationData);
        }

        #endregion

        /// <summary>
        /// Only simulated instruments are initialized. The fit counts as binaural, and shares one
        /// session Guid, only when exactly two are simulated. With one simulated and one live
        /// instrument, isBinaural is false and the session passed is null.
        /// </summary>
        public void RunBestFitInitializeIfSimulation(PatientAgeGroup patientAgeGroup)
        {
            using (FittingDataManager.CreateBinauralEventTransaction())
            {
                IEnumerable<IFittingInstrument> simulations = FittingDataManager.Instruments
                    .Where(x => x.Source == FittingInstrumentSource.Simulation);

                bool isBinaural = simulations.Count() == 2;

                Guid? session = new Guid?(Guid.NewGuid());

                foreach (IFittingInstrument fittingInstrument in simulations)
                {
                    fittingInstrument.BestFitter.BestFitSimulationInitialize(isBinaural, isBinaural ? session : null, patientAgeGroup);
                }
            }
        }

        /// <summary>
        /// Runs on whichever context is current, with both prompt conditions enabled. Whether the
        /// best fit ran is not returned.
        /// </summary>
        public void DoBestFit(BestFitMode bestFitMode)
        {
            CurrentContext.TryExecuteBestFit(bestFitMode, BestFitPromptConditions.AutomaticSwitch | BestFitPromptConditions.ManualSwitch);
        }

        /// <summary>
        /// Returns null for any side other than Left, Right or Binaural, which makes
        /// TryExecuteBestFit return false.
        /// </summary>
        private IFittingContext GetContext(FittingSide side)
        {
            if (side == FittingSide.Binaural)
            {
                return BinauralContext;
            }
            if (side == FittingSide.Left)
            {
                return LeftContext;
            }
            if (side == FittingSide.Right)
            {
                return RightContext;
            }
            return null;
        }

        public bool TryExecuteBestFit(FittingSide side, BestFitMode bestFitMode, BestFitPromptConditions promptConditions = BestFitPromptConditions.AutomaticSwitch | BestFitPromptConditions.ManualSwitch)
        {
            return GetContext(side)?.TryExecuteBestFit(bestFitMode, promptConditions) == true;
        }

        #region Feature Support

        /// <summary>
        /// Features fall into these groups: those checked on the current side's instruments, those
        /// checked on the supported side, those needing any instrument or both instruments, those
        /// that depend on the real-time runner, and those that are always on. Any feature not
        /// listed returns false.
        /// </summary>
        public bool SupportsFeature(FittingFeatures feature)
        {
            switch (feature)
            {
                // True when any single side of CurrentSide supports the feature, via
                // SupportedByFittingInstrument.
                case FittingFeatures.DirectionalDataLog:
                case FittingFeatures.ResetDataLog:
                case FittingFeatures.SingleMicNoiseReduction:
                case FittingFeatures.MonauralNoiseReduction:
                    return SupportedBySide(CurrentSide, feature);

                case FittingFeatures.DataLog:
                    return SupportedBySide(SupportedSide, feature);

                // True when at least one instrument in the pair supports the feature, judged by
                // InstrumentSupportsFeature.
                case FittingFeatures.SpeechMappingScreen:
                case FittingFeatures.SelfDiagnosis:
                case FittingFeatures.Accessories:
                case FittingFeatures.AccessoriesLE:
                case FittingFeatures.AudioStreaming:
                case FittingFeatures.Cros:
                case FittingFeatures.AutoFit:
                case FittingFeatures.FeedbackCanceller:
                case FittingFeatures.UserControls:
                case FittingFeatures.Tinnitus:
                case FittingFeatures.CloudFeatures:
                case FittingFeatures.FallManagement:
                case FittingFeatures.CloudProgramming:
                    return SupportedByEitherInstrument(feature);

                case FittingFeatures.SpeechMapping:
                case FittingFeatures.SpeechMappingControls:
                    return FittingDataManager.RealTimeManager.IsRealTimeFeatureSupported;

                // These views are unavailable while the real-time runner for the current side is
                // running.
                case FittingFeatures.GainView:
                case FittingFeatures.InputStimulusSinusoid:
                    return !FittingDataManager.RealTimeManager.RealTimeRunnerStatus[CurrentSide].IsRunning();

                // The technical toolbox setting keeps the coupler available even while real-time
                // data runs.
                case FittingFeatures.Coupler2CC:
                    return IsToolBoxEnabled || !FittingDataManager.RealTimeManager.RealTimeRunnerStatus[CurrentSide].IsRunning();

                // Also unavailable when any supported device has only one preset.
                case FittingFeatures.MultiCurveView:
                    return !FittingDataManager.RealTimeManager.RealTimeRunnerStatus[CurrentSide].IsRunning() && !IsSingleMemoryDeviceInFitting;
                case FittingFeatures.ShowInputStimulusCurves:
                    return !FittingDataManager.RealTimeManager.RealTimeRunnerStatus[CurrentSide].IsRunning();

                // Currently Enabled Features
                case FittingFeatures.DemoRoom:
                case FittingFeatures.OutputView:
                case FittingFeatures.InputStimulusSpeech:
                case FittingFeatures.ShowInputStimulusSelectionInMenu:
                case FittingFeatures.ShowGraphIndicatorButtons:
                case FittingFeatures.GraphDisplayModeChange:
                case FittingFeatures.FittingFormulaChange:
                case FittingFeatures.SaveSession:
                case FittingFeatures.BestFit:
                case FittingFeatures.AcousticOptions:
                case FittingFeatures.AudiogramThresholds:
                case FittingFeatures.MemoryBar:
                    return true;

                case FittingFeatures.VerifyLoudness:
                case FittingFeatures.FrequencyTranslation:
                case FittingFeatures.AutoAcclimatization:
                    return SupportedByEitherInstrument(feature);

                case FittingFeatures.CouplerNone:
                    return true;

                case FittingFeatures.InstrumentCopy:
                    return CanCopy(LeftContext.VirtualHearingAid, RightContext.VirtualHearingAid);

                // Needs device support on at least one side, plus either the ability to measure
                // now or a previous measurement to review.
                case FittingFeatures.AutoRealEarMeasurement:
                    return SupportedByEitherInstrument(feature) && (CanPerformREMTargetMatch || CanReviewREMTargetMatch);

                // Every instrument in the pair must report a paired wireless configuration.
                case FittingFeatures.PairedWireless:
                    return SupportedByBothInstruments(feature);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Expands the side into single sides and returns true at the first instrument that
        /// supports the feature.
        /// </summary>
        private bool SupportedBySide(FittingSide side, FittingFeatures feature)
        {
            foreach (Side fittingSide in side.GetSingleDormerex2SideIterator())
            {
                if (SupportedByFittingInstrument(FittingInstruments[fittingSide], feature))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles only the data-log and noise-reduction features. Every other feature is false
        /// here.
        /// </summary>
        private bool SupportedByFittingInstrument(IFittingInstrument fittingInstrument, FittingFeatures feature)
        {
            switch (feature)
            {
                case FittingFeatures.DataLog:
                    return fittingInstrument.DataLogSideManager.IsDataLogSupported;

                case FittingFeatures.DirectionalDataLog:
                    return fittingInstrument.DataLogSideManager.IsDirectionalDataLogSupported;

                case FittingFeatures.ResetDataLog:
                    return fittingInstrument.DataLogSideManager.CanClearDataLog;

                case FittingFeatures.SingleMicNoiseReduction:
                    return FeatureUtils.SupportsSingleMicNoiseReduction(fittingInstrument.VirtualHearingAid);

                case FittingFeatures.MonauralNoiseReduction:
                    return FeatureUtils.SupportsMNR(fittingInstrument.VirtualHearingAid);

                default:
                    return false;
            }
        }

        /// <summary>
        /// An instrument without a virtual hearing aid supports nothing, not even VerifyLoudness,
        /// which is otherwise always true.
        /// </summary>
        public static bool InstrumentSupportsFeature(IFittingInstrument fittingInstrument, FittingFeatures feature)
        {
            IVirtualHearingAid vha = fittingInstrument.VirtualHearingAid;
            if (vha == null)
            {
                return false;
            }

            switch (feature)
            {
                case FittingFeatures.Accessories:
                    return vha.IsComponentSupported<IAccessoriesFeature>();

                case FittingFeatures.AccessoriesLE:
                    return vha.IsComponentSupported<PRINOZO.VirtualFitting.Features.Accessories.LEAudio.IAccessoriesLEAudioFeature>();

                case FittingFeatures.AudioStreaming:
                    return fittingInstrument.GetMecoControls(MecoModelInputSource.Streaming) != null;

                case FittingFeatures.Cros:
                    return vha.GetComponent<ICrosFeature>() != null;

                case FittingFeatures.SingleMicNoiseReduction:
                    return FeatureUtils.SupportsSingleMicNoiseReduction(vha);

                case FittingFeatures.MonauralNoiseReduction:
                    return FeatureUtils.SupportsMNR(vha);

                case FittingFeatures.FeedbackCanceller:
                    return vha.IsComponentSupported<PRINOZO.VirtualFitting.Features.FeedbackCancellation.IFeedbackCancellationFeature>();

                case FittingFeatures.UserControls:
                    return vha.IsComponentSupported<PRINOZO.VirtualFitting.Features.UserControls.IUserControlsFeature>();

                case FittingFeatures.VerifyLoudness:
                    return true;

                case FittingFeatures.SpeechMappingScreen:
                    // This means that it's assumed that the HU is loading the IRealTimeRunnerService compatible Services, and the tool is loading the transport layer
                    return fittingInstrument.FittingDataManager.RealTimeManager.IsRealTimeFeatureSupported;

                case FittingFeatures.FrequencyTranslation:
                    return vha.IsComponentSupported<PRINOZO.VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature>();

                case FittingFeatures.AutoAcclimatization:
                    return vha.GetComponent<IGainAcclimationFeature>()?.AutomaticGainAcclimation != null;

                case FittingFeatures.PairedWireless:
                    return vha.GetComponent<IFittingConfigurationFeature>()?.WirelessConfiguration.IsAidPaired() == true;

                case FittingFeatures.Tinnitus:
                    return fittingInstrument.TinnitusManager.IsTinnitusSupported;

                case FittingFeatures.CloudFeatures:
                    return FeatureUtils.SupportsCloudFeatures(vha);

                case FittingFeatures.SelfDiagnosis:
                    return fittingInstrument.SelfDiagnosisSideManager.SelfCheckService != null;

                case FittingFeatures.FallManagement:
                    return vha.IsComponentSupported<PRINOZO.VirtualFitting.Features.EmergencyManagement.IEmergencyManagementFeature>();

                case FittingFeatures.CloudProgramming:
                    // Needs the cloud remote-programming switch from the app controller as well as
                    // the device's cloud feature support.
                    return AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingEnabled == true && FeatureUtils.SupportsCloudFeatures(vha);

                case FittingFeatures.AutoRealEarMeasurement:
                    return (vha.GetComponent<PRINOZO.VirtualFitting.Features.MeasuredRealEarData.IMeasuredRealEarDataFeature>()?.AutoRealEarMeasurementSubFeature != null);

                case FittingFeatures.AutoFit:
                    // True when the auto-fit manager's supported sides include this instrument's
                    // own side.
                    return fittingInstrument.FittingDataManager.AutoFitManager.FittingSupportedSides.IsSideIncluded(fittingInstrument.Side);

                default:
                    return false;
            }
        }

        private bool SupportedByEitherInstrument(FittingFeatures feature)
        {
            // An instrument without a virtual hearing aid counts as not supporting the feature.
            return FittingInstruments.Any(fi => InstrumentSupportsFeature(fi, feature));
        }

        private bool SupportedByBothInstruments(FittingFeatures feature)
        {
            return FittingInstruments.All(fi => InstrumentSupportsFeature(fi, feature));
        }

        public void TurnOffAllCurrentMemoryAdaptiveFeaturesForAllInstruments(FittingSide side)
        {
            // Only Left, Right and Binaural are accepted. Any other side throws before the context
            // list is built.
            if (side != FittingSide.Left && side != FittingSide.Right && side != FittingSide.Binaural)
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "Invalid side fed to TurnOffAllCurrentMemoryAdaptiveFeaturesForAllConnectedInstruments: {0}", side));
            }

            List<SideContext> sides = new List<SideContext>(2);

            switch (side)
            {
                case FittingSide.Left:
                    sides.Add(LeftContext);
                    break;
                case FittingSide.Right:
                    sides.Add(RightContext);
                    break;
                case FittingSide.Binaural:
                    sides.Add(LeftContext);
                    sides.Add(RightContext);
                    break;
                default:
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, "Invalid side: {0}", side));
            }
        }

        #endregion

        #region Show RMS Value

        /// <summary>
        /// The starting value is read from the settings file when the model is constructed.
        /// </summary>
        private bool _ShowRMSValue = ReadWriteDefaultRMSValueFromFile(null);
        public bool ShowRMSValue
        {
            get { return _ShowRMSValue; }
            set
            {
                _ShowRMSValue = value;
                OnShowRMSValueChanged();
            }
        }

        /// <summary>
        /// With null, it reads the file: a missing file gives false, and its text is parsed with
        /// Convert.ToBoolean, which throws FormatException for text that is not a boolean. With a
        /// value, it writes "True" or "False" and returns false.
        /// </summary>
        private static bool ReadWriteDefaultRMSValueFromFile(bool? newValue)
        {
            string dir =
                Path.Combine(
                    AppPathManager.LocalApplicationDataDirectory,
                    "FittingModelStartingState.settings");

            if (newValue == null)
            {
                return File.Exists(dir) && Convert.ToBoolean(File.ReadAllText(dir), CultureInfo.InvariantCulture);
            }

            string outputString = newValue.Value.ToString(CultureInfo.InvariantCulture);
            File.WriteAllText(dir, outputString);
            return false;
        }

        private WeakMulticastDelegate<EventHandler> _ShowRMSValueChanged;

        /// <summary>
        /// Every set writes the file and notifies listeners, even when the value did not change.
        /// </summary>
        private void OnShowRMSValueChanged()
        {
            ReadWriteDefaultRMSValueFromFile(ShowRMSValue);
            _ShowRMSValueChanged?.Invoke(this, EventArgs.Empty);
        }

        [WeakEvent("_ShowRMSValueChanged")]
        public event EventHandler ShowRMSValueChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _ShowRMSValueChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _ShowRMSValueChanged, value);
            }
        }

        #endregion

        /// <summary>
        /// Plain flag stored for callers. This class only stores it and never reads it.
        /// </summary>
        private bool _ShowingMonauralOnlyScreen = false;

        public bool ShowingMonauralOnlyScreen
        {
            get
            {
                return _ShowingMonauralOnlyScreen;
            }
            set
            {
                _ShowingMonauralOnlyScreen = value;
            }
        }

        /// <summary>
        /// Only a binaural fitting can be incompatible. That is the case when the two sides differ
        /// in product profile or tier. A configuration missing on one side counts as different when
        /// the other side has one.
        /// </summary>
        public bool BinauralCircuitsIncompatible
        {
            get
            {
                IHearingAidConfiguration l = LeftContext?.VirtualHearingAid?.HearingAidConfiguration;
                IHearingAidConfiguration r = RightContext?.VirtualHearingAid?.HearingAidConfiguration;

                if (SupportedSide == FittingSide.Binaural)
                {
                    return (l?.ProductProfile != r?.ProductProfile) || (l?.Tier != r?.Tier);
                }

                return false;
            }
        }

        /// <summary>
        /// The device models come from the first instrument's communications manager. Each side
        /// with a hearing aid gets a start aid, and a side without one stays null. IsBrandedBySuite
        /// defaults to true when no parameter accessor exists. Each aid then receives the other
        /// side's serial number.
        /// </summary>
        public IPair<IStartFittingAid> CreateStartFittingAidsForContinuationFitting()
        {
            IReadOnlyPair<IDeviceModel> selectedInstruments = FittingInstruments.First().FittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.DeviceModels;

            IPair<IStartFittingAid> startFittingAids = FittingInstruments.Convert<IStartFittingAid>(
                i =>
                i.VirtualHearingAid == null
                    ? null
                    : new StartFittingAidFromVirtualHearingAid(
                        i.VirtualHearingAid,
                        i.MarketedHearingAidController.MarketedHearingAidConfigurationKey,
                        selectedInstruments[i.Side].ParameterAccessor?.IsBrandedBySuite ?? true));

            startFittingAids.ForEachSide((sfa, side) => sfa.OtherSideSerialNumber = FittingInstruments[side].OtherSideSerialNumber);

            return startFittingAids;
        }

        /// <summary>
        /// Starts at 1 Hz, so the result is never below 1. For example, valid sides of 8000 Hz and
        /// 10000 Hz give 10000, and no valid side gives 1.
        /// </summary>
        public int GetMaxProductBandwidth()
        {
            const int minimumProductHz = 1; // PLATFORMIZED - min Hz for a product ///may not be needed but is a safeguard

            int productBandwith = minimumProductHz;

            foreach (IVirtualHearingAid vha in GetValidInstruments())
            {
                int vhaBandwith = vha.ChannelConfiguration.GetProductBandwidthInHz();

                productBandwith = vhaBandwith > productBandwith ? vhaBandwith : productBandwith;
            }

            return productBandwith;
        }

        /// <summary>
        /// Unless only notes are synced, each side with a serializer gets a fitting item, its
        /// serialized state, and its REM measurement when one exists now or was stored before. The
        /// journal is then updated or cleared from SessionNotes.
        /// </summary>
        public void SynchronizeOfficeSystemFitting(IOfficeSystemFittingSession session, bool isSnapshot, bool sessionNotesOnly)
        {
            if (!sessionNotesOnly)
            {
                foreach (FittingSide fittingSide in FittingSide.Binaural.GetSingleSideIterator())
                {
                    Side side = fittingSide.ToSide();
                    IFittingStateSerializer sideFittingObject = FittingCondition.GetFittingStateSerializer(side);
                    if (sideFittingObject == null)
                    {
                        continue;
                    }

                    if (session.Fittings[side] == null)
                    {
                        session.Add(OfficeSystemLibrary.Instance.ItemFactory.CreateFitting(side));
                    }

                    // For a snapshot, the serializer stores a fresh FittingId. The model's own id
                    // is put back right after, so the live session keeps its id.
                    var backupFittingId = FittingId;
                    if (isSnapshot)
                    {
                        FittingId = Guid.NewGuid();
                    }

                    sideFittingObject.StoreObjectsToSerialize(this, side);

                    FittingId = backupFittingId;

                    var autoRemModel = FittingInstruments[side]?.AutoRealEarMeasurementDataManager?.GetAutoRealEarMeasurementDataModelFromCurrentSession();
                    if (autoRemModel != null || session.RealEarMeasurements[side] != null)
                    {
                        if (session.RealEarMeasurements[side] == null)
                        {
                            session.Add(OfficeSystemLibrary.Instance.ItemFactory.CreateMeasurement(side, OfficeSystemMeasurementSubType.ProFit_Measurement_RealEarMeasurement));
                        }

                        session.RealEarMeasurements[side].UpdateData(autoRemModel);
                    }

                    session.Fittings[side].Data = sideFittingObject;
                }
            }

            // Journal?.IsDirty != false is true when there is no journal or when it is dirty, so
            // notes-only syncs skip clean journals.
            if (!sessionNotesOnly || session.Journal?.IsDirty != false)
            {
                if (SessionNotes?.IsReadOnly != true)
                {
                    // Null, empty or snapshot notes reset the journal subtype. Read-only notes are
                    // never touched.
                    if (SessionNotes == null || SessionNotes.IsModelEmpty || isSnapshot) // delete session notes
                    {
                        session.Journal?.UpdateSubType(OfficeSystemJournalSubType.None, null);
                    }
                    else
                    {
                        if (session.Journal == null)
                        {
                            session.Add(OfficeSystemLibrary.Instance.ItemFactory.CreateJournal(OfficeSystemJournalSubType.None));
                        }

                        session.Journal.UpdateSubType(OfficeSystemJournalSubType.SessionNotes, SessionNotes.Markdown);
                        session.Journal.UpdateData(SessionNotes);
                    }
                }
            }
        }

        /// <summary>
        /// Read from configuration on every access and compared to "true" after lower-casing.
        /// </summary>
        public bool IsToolBoxEnabled => AppConfigSettings.GetAppSettingFromAnywhere("ShowTechnicalToolbox")?.ToLowerInvariant() == "true";

        /// <summary>
        /// Once cleared, it stays false, so UpdateFittingProgress raises progress at most once per
        /// model.
        /// </summary>
        private bool _canUpdateFittingProgress = true;

        /// <summary>
        /// Applies only to live or remote fittings. The config switch can disable it for good.
        /// NotStarted advances to PreTest, and any other state to Fit. Each supported instrument
        /// keeps the higher of its own value and the new one, so progress is never lowered.
        /// </summary>
        public void UpdateFittingProgress()
        {
            _canUpdateFittingProgress = _canUpdateFittingProgress && !(AppConfigSettings.GetAppSettingBool("PreventInitialPromptsFromBeingMarkedCompleted") ?? false);
            if (IsThereALiveFitting || IsRemoteFitting)
            {
                if (_canUpdateFittingProgress)
                {
                    _canUpdateFittingProgress = false;
                    FittingProgress newProgress = FittingProgress == FittingProgress.NotStarted ? FittingProgress.PreTest : FittingProgress.Fit;

                    FittingInstruments.ViewFrom(SupportedSide).ForEach(fi =>
                    {
                            IFittingConfigurationFeature fc = fi.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
                            fc.FittingProgress = (FittingProgress)Math.Max((int)newProgress, (int)fc.FittingProgress);
                    });
                }
            }
        }

        /// <summary>
        /// Returns null when neither side has updated custom presets. Identifiers come from the
        /// left snapshots when they exist, otherwise from the right, and each identifier is looked
        /// up in both sides' snapshots.
        /// </summary>
        public IReadOnlyList<CustomPresetUpdateInfo> GetCloudDataToSave(bool includeCurrentPreset)
        {
            var leftCustomPresetsToSave = this.LeftContext.FittingInstrument?.CloudInformation
                ?.GetUpdatedCustomPresetSnapshots(includeCurrentPreset);
            var rightCustomPresetsToSave = this.RightContext.FittingInstrument?.CloudInformation
                ?.GetUpdatedCustomPresetSnapshots(includeCurrentPreset);

            if (leftCustomPresetsToSave?.Any() != true && rightCustomPresetsToSave?.Any() != true)
            {
                return null;
            }

            return (leftCustomPresetsToSave?.Keys ?? rightCustomPresetsToSave.Keys)
                .Select(identifier => new CustomPresetUpdateInfo
                                          {
                                              Identifier = identifier,
                                              LeftInstrumentValues = leftCustomPresetsToSave?[identifier].InstrumentValues,
                                              RightInstrumentValues = rightCustomPresetsToSave?[identifier].InstrumentValues,
                                          })
                .ToList();
        }

        /// <summary>
        /// When the first valid instrument's current preset is a custom one that was unloaded, the
        /// model switches, with mediation, to its star-normal preset.
        /// </summary>
        private async void CloudPresetsManagerOnCustomPresetUnloadedFromCurrentInstrument(object sender, EventArgs e)
        {
            var instrument = GetValidInstruments().FirstOrDefault();
            if (instrument != null && PresetUtils.IsCustomPreset(instrument, CurrentPresetIndex))
            {
                var prePresetIndex = PresetUtils.GetStarNormalPresetIndex(instrument);

                await SetCurrentPresetIndexWithMediationAsync(SupportedSide, prePresetIndex).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Promotes a live or remote fitting that was not yet cloud-connected once the data service
        /// reports the patient connected with custom presets. The handler then unsubscribes itself,
        /// so the promotion happens once.
        /// </summary>
        private void DataService_PatientCustomPresetsChanged(object sender, EventArgs e)
        {
            if (Initialized)
            {
                if (IsThereALiveFitting || IsRemoteFitting)
                {
                    if (IsCloudConnectedFitting == false)
                    {

                        var cloudDataService = sender as ICloudDataService;
                        if (cloudDataService.IsPatientConnectedToCurrentUser && cloudDataService.PatientCustomPresets != null)
                        {
                            IsCloudConnectedFitting = true;
                            AppController.Instance.CloudServiceManager.DataService.PatientCustomPresetsChanged -= DataService_PatientCustomPresetsChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When no supported side is simulated, or in PatientBase without AllowAllMeasurementTools,
        /// measuring needs a live, non-remote fitting plus office-system auto-REM support, the
        /// network-scan preference, or that setting. Otherwise, for a simulation outside restricted
        /// PatientBase, it returns true.
        /// </summary>
        public bool CanPerformREMTargetMatch
        {
            get
            {
                if (!IsAnySupportedSide(FittingInstrumentSource.Simulation) ||
                    (OfficeSystemManager.CurrentRoot.OfficeSystemName == OfficeSystemName.PatientBase &&
                    !(AppConfigSettings.GetAppSettingBool("AllowAllMeasurementTools") ?? false)))
                {
                    return IsThereALiveFitting
                               && !FittingDataManager.CommServices.GetInterface<IFittingServices>().IsRemoteFitting
                           && (OfficeSystemManager.CurrentRoot.SupportsAutoRealEar
                               || new AutoRealEarAccessUserPreferencesFacade().ScanNetworkForVerifits
                               || (AppConfigSettings.GetAppSettingBool("AllowAllMeasurementTools") ?? false));
                               
                }

                return true;
            }
        }

        /// <summary>
        /// True when any instrument has a previously stored auto-REM data model.
        /// </summary>
        public bool CanReviewREMTargetMatch => FittingInstruments.Any(fi => fi.AutoRealEarMeasurementDataManager?.GetPreviousAutoRealEarMeasurementDataModel() != null);

        #region SCIF

        private WeakMulticastDelegate<EventHandler> _scifStateChanged;
        private WeakMulticastDelegate<EventHandler> _isPatientBleBlockedChanged;
        /// <summary>
        /// Filled on the first read of ScifCompatibility. No member here clears it.
        /// </summary>
        private ScifCompatibility? _scifCompatibility;

        [WeakEvent("_scifStateChanged")]
        public event EventHandler ScifStateChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _scifStateChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _scifStateChanged, value);
            }
        }
        [WeakEvent("_isPatientBleBlockedChanged")]
        public event EventHandler IsPatientBleBlockedChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _isPatientBleBlockedChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _isPatientBleBlockedChanged, value);
            }
        }

        /// <summary>
        /// These two only notify subscribers. The model itself does not watch SCIF or BLE state.
        /// </summary>
        public void FireScifStateChanged()
        {
            _scifStateChanged?.Invoke(this, EventArgs.Empty);
        }
        public void FireIsPatientBleBlockedChanged()
        {
            _isPatientBleBlockedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every supported instrument must report SCIF as enabled. A missing feature or value
        /// counts as false.
        /// </summary>
        public bool IsScifEnabled => SupportedFittingInstruments.All(x => x.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled?.Position == true);

        /// <summary>
        /// A supported side without a hearing aid makes the whole result false.
        /// </summary>
        public bool IsScifAllowed => SupportedFittingInstruments.All(x =>
        {
            var hearingAid = x.VirtualHearingAid;
            if (hearingAid == null)
            {
                return false;
            }

            return hearingAid.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed == true;
        });

        /// <summary>
        /// Taken from the first supported instrument, with the enum default when that instrument
        /// has no value. It is cached after the first read, so later changes on the instrument are
        /// not reflected.
        /// </summary>
        public ScifCompatibility ScifCompatibility => _scifCompatibility ?? ((ScifCompatibility?)SupportedFittingInstruments.First().VirtualHearingAid
            ?.GetComponent<IFittingConfigurationFeature>()?.ScifCompatibility).GetValueOrDefault().Using(o => _scifCompatibility = o);

        /// <summary>
        /// Available only when every supported instrument exposes the blocked setting at all.
        /// </summary>
        public bool IsPatientBleBlockedAvailable => SupportedFittingInstruments.All(x => x.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsPatientBleBlocked != null);

        public bool IsPatientBleBlocked => SupportedFittingInstruments.All(x => x.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsPatientBleBlocked?.Position == true);

        #endregion
    }
}
