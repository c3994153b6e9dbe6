/*
 * Drives one fitting screen. It owns a screen view and view model, switches the lower area between
 * normal content and full-screen warning messages, and shows or hides the left, right and binaural
 * sub-directors to match the current fitting side. Construction runs Initialize, which either
 * borrows the view objects from the most recently created compatible director or builds new ones.
 * Show fills in the title, age-group subtitle and lower content, subscribes to state events and
 * picks a per-side data context, and Hide reverses those subscriptions. Per-side view models and
 * their service providers are cached in _DataContexts and rebuilt after an instrument change, with
 * derived classes supplying them through CreateServiceProvider, CreateViewModel and the
 * activate/deactivate hooks.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Application.Main.Directors
{
    using BinauralDirectorType = FittingBinauralDirector;

    public abstract class FittingScreenDirector : FittingDirector
    {
        public const int TabHeight = 31;

        /// <summary>
        /// Created from State on first access and kept until Dispose, which disposes it and clears
        /// the field so that a later access would build a new one.
        /// </summary>
        protected VisualCuesMediatorManager VisualCuesMediatorManager
        {
            get
            {
                if (_visualCuesMediatorManager == null)
                {
                    _visualCuesMediatorManager = new VisualCuesMediatorManager(State);
                }
                return (_visualCuesMediatorManager);
            }
        }

        /// <summary>
        /// A second, separate manager built the same way, so multicurve cues never share a mediator
        /// instance with the one behind VisualCuesMediatorManager.
        /// </summary>
        protected VisualCuesMediatorManager MulticurveVisualCuesMediatorManager
        {
            get
            {
                if (_multicurveVisualCuesMediatorManager == null)
                {
                    _multicurveVisualCuesMediatorManager = new VisualCuesMediatorManager(State);
                }
                return (_multicurveVisualCuesMediatorManager);
            }
        }

        /// <summary>
        /// A derived class's Initialize override runs here, inside this base constructor, so it
        /// executes before the derived constructor body and must not rely on values that body sets.
        /// </summary>
        protected FittingScreenDirector(ProFitFittingController controller)
            : base(controller)
        {
            // Called here and again by PopulateMainAppForm, so a director that copies its controls
            // from another still listens for instrument changes.
            ForceDirectorToListenToInstrumentChanged();
            if (_InitializedPrivate == false)
            {
                Initialize();
                _InitializedPrivate = true;
            }
        }

        /// <summary>
        /// The returned text is written to the view model's Title on every Show.
        /// </summary>
        protected abstract string GetTitle();

        /// <summary>
        /// Read through the composite on each access, so after the composite swaps in a new view
        /// model on a binaural instrument change, callers get the new one.
        /// </summary>
        public FittingScreenViewModel FittingScreenViewModel
        {
            get
            {
                return (_fittingScreenViewComposite.FittingScreenViewModel);
            }
        }

        protected FittingScreenView FittingScreenView
        {
            get
            {
                return (_fittingScreenViewComposite.FittingScreenView);
            }
        }

        protected virtual void Initialize()
        {
            try
            {
                // When the last compatible director is a FittingScreenDirector, its view objects
                // are reused, so both directors drive the same view instances instead of each
                // creating its own.
                Director compatibleDirector = Controller.GetMostRecentlyCreatedCompatibleDirector(this);
                if (compatibleDirector is FittingScreenDirector)
                {
                    CopyControlsFromCompatibleDirector(compatibleDirector);
                }
                else
                {
                    PopulateMainAppForm();
                }
            }
            finally
            {
                // Inside finally so that this director becomes the copy source for the next
                // compatible director even when building the view throws.
                Controller.SetMostRecentlyCreatedCompatibleDirector(this);
            }
            return;
        }//Initialize()

        protected virtual void CopyControlsFromCompatibleDirector(
            Director mostRecentlyCreatedCompatibleDirector)
        {
            Logger.LogDebugEntry("FittingMainDirector - In Local Copy", null);
            FittingScreenDirector fmd = mostRecentlyCreatedCompatibleDirector as FittingScreenDirector;
            // These objects are shared by reference with the source director, so the composite and
            // its view model are the same instances for both.
            _fittingScreenViewComposite = fmd._fittingScreenViewComposite;
            _circuitsIncompatibleContent = fmd._circuitsIncompatibleContent;
            _memoriesIncompatibleContent = fmd._memoriesIncompatibleContent;
            _musicFineTuningNotSupportedContent = fmd._musicFineTuningNotSupportedContent;
            return;
        }//void CopyControlsFromCompatibleDirector(Director mostRecentlyCreatedCompatibleDirector)

        protected virtual void PopulateMainAppForm()
        {
            // The composite subscribes to the model's binaural instrument event and holds that
            // subscription until it is disposed.
            _fittingScreenViewComposite = new FittingScreenViewComposite(State, Controller);
            // Lets the view span two rows of its parent; the attached value only takes effect when
            // that parent is a Grid.
            Grid.SetRowSpan(FittingScreenView, 2);

            // Each warning is a centred, wrapped, bold message built once here and then reused by
            // UpdateLowerContent.
            _circuitsIncompatibleContent = CreateFullScreenTextBlock(UITranslator.GetString(ProFitStringKeys.UIMessages_IncompatibleCircuits));
            _nonFittingGraphCircuitsIncompatibleContent = new IncompatibleCircuitsView();
            _memoriesIncompatibleContent = CreateFullScreenTextBlock(UITranslator.GetString(ProFitStringKeys.UIMessages_IncompatibleMemories));
            _nonFittingGraphMemoriesIncompatibleContent = new IncompatibleMemoriesView();
            _musicFineTuningNotSupportedContent = CreateFullScreenTextBlock(UITranslator.GetString(ProFitStringKeys.UIMessages_NotAvailableWhileUsingBinauralGenresColonDisableTheseProgramsToAccessMusicFineTuning));
            ForceDirectorToListenToInstrumentChanged();

            // Set only on this path, not when the controls are copied from another director.
            _PopulatedMainAppForm = true;
            return;
        }//void PopulateMainAppForm()

        /// <summary>
        /// Font family and brush are looked up by resource key in the application resources at call
        /// time; the as casts yield null when a key is missing or holds another type.
        /// </summary>
        protected TextBlock CreateFullScreenTextBlock(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontFamily = System.Windows.Application.Current.TryFindResource("defaultFontFamily") as FontFamily,
                Foreground = System.Windows.Application.Current.TryFindResource("defaultFontBrush") as Brush,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
        }//TextBlock CreateFullScreenTextBlock(string text)

        /// <summary>
        /// Hook for the normal lower-area content. Show calls it only once and caches the result in
        /// _lowerContent; the base returns null, which leaves the lower area empty whenever no
        /// warning applies.
        /// </summary>
        protected virtual FrameworkElement CreateLowerContent()
        {
            return (null);
        }

        /// <summary>
        /// Marks the view model active before inserting the view; HideCompletely does the mirror
        /// image, removing the view first and then deactivating.
        /// </summary>
        public override void ShowCompletely()
        {
            base.ShowCompletely();
            FittingScreenViewModel.IsActive = true;
            InspireView.AddContent(FittingScreenView);
            return;
        }//void ShowCompletely()

        public override void HideCompletely()
        {
            base.HideCompletely();
            InspireView.RemoveContent(FittingScreenView);
            FittingScreenViewModel.IsActive = false;
            return;
        }//void HideCompletely()

        public override void Show()
        {
            base.Show();

            FittingScreenViewModel.Title = GetTitle();

            // The current pediatric group is looked up in the static tables, and a hit shows the
            // translated group name in square brackets as the subtitle.
            string pediatricSubTitle;
            // Age groups without an entry in the table clear the subtitle and tooltip, so no
            // text from an earlier Show stays in place.
            if (PediatricSubTitles.TryGetValue(BirthDateManager.OfficeSystemPediatricGroup, out pediatricSubTitle))
            {
                FittingScreenViewModel.SubTitle = string.Format(CultureInfo.CurrentCulture, "[{0}]", pediatricSubTitle);
            }
            else
            {
                FittingScreenViewModel.SubTitle = null;
            }

            string pediatricSubTitleToolTip;
            if (PediatricSubTitleToolTips.TryGetValue(BirthDateManager.OfficeSystemPediatricGroup, out pediatricSubTitleToolTip))
            {
                FittingScreenViewModel.SubTitleToolTip = pediatricSubTitleToolTip;
            }
            else
            {
                FittingScreenViewModel.SubTitleToolTip = null;
            }

            // The lower content is created on the first Show only and reused on every later Show
            // of this director.
            if (_lowerContent == null)
            {
                _lowerContent = CreateLowerContent();
            }
            FittingScreenViewModel.LowerContent = _lowerContent;

            // These five subscriptions are removed one for one in Hide; a second Show without a
            // Hide in between would add each handler twice, because += on an event does not skip
            // duplicates.
            State.SideChanged += State_SideChanged;
            State.PresetChanged += State_MemoryChanged;
            State.CurrentPresetEnabledChanged += State_CurrentMemoryEnabledChanged;
            State.CurrentMemoryEnvironmentChanged += State_CurrentMemoryEnvironmentChanged;
            Controller.RealTimePresentationMediator.RealTimeViewPresentedChanged += RealTimePresentationMediator_RealTimeViewPresentedChanged;

            // Picks or builds the view model for the current side before ActivateCurrentViewModel
            // works on it.
            RefreshCurrentDataContext();
            ActivateCurrentViewModel();

            // Runs after _lowerContent is set, so the no-warning branch has content to fall back
            // on; EnforceSideRules then shows the sub-director for the current side.
            UpdateLowerContent();
            EnforceSideRules();

            InspireView.TopLevelView.ResetMainContentArea();
            return;
        }//void Show()

        public override void Hide()
        {
            base.Hide();
            // Clears the lower area so the cached content is detached from the view model while
            // this director is hidden.
            FittingScreenViewModel.LowerContent = null;

            DeActivateCurrentViewModel();

            State.SideChanged -= State_SideChanged;
            State.PresetChanged -= State_MemoryChanged;
            State.CurrentPresetEnabledChanged -= State_CurrentMemoryEnabledChanged;
            State.CurrentMemoryEnvironmentChanged -= State_CurrentMemoryEnvironmentChanged;
            Controller.RealTimePresentationMediator.RealTimeViewPresentedChanged -= RealTimePresentationMediator_RealTimeViewPresentedChanged;

            // All three sub-directors are hidden whatever the current side, because any of them
            // may have been shown by EnforceSideRules.
            if (BinauralDirector != null)
            {
                BinauralDirector.Hide();
            }
            if (RightDirector != null)
            {
                RightDirector.Hide();
            }
            if (LeftDirector != null)
            {
                LeftDirector.Hide();
            }
            InspireView.TopLevelView.ResetMainContentArea();

            return;
        }//void Hide()

        protected virtual bool BinauralAndCircuitsAreIncompatible()
        {
            // Example: with CurrentSide Left and State.BinauralCircuitsIncompatible true this
            // returns false, since the check applies only in binaural mode.
            return (State.CurrentSide == FittingSide.Binaural && AreCircuitsIncompatible());
        }

        protected virtual bool AreCircuitsIncompatible()
        {
            // True when either the state flag or the binaural director's custom-circuit flag is
            // set; without a binaural director only the state flag counts.
            bool areIncompatible = (State.BinauralCircuitsIncompatible);

            if (BinauralDirector != null)
            {
                areIncompatible |= BinauralDirector.CustomCircuitsIncompatible;
            }

            return areIncompatible;
        }//bool AreCircuitsIncompatible()

        protected virtual bool BinauralAndMemoriesAreIncompatible()
        {
            return (State.CurrentSide == FittingSide.Binaural && AreMemoriesIncompatible());
        }//bool BinauralAndMemoriesAreIncompatible()

        protected virtual bool AreMemoriesIncompatible()
        {
            // The base never reports memory incompatibility; derived screens override this to
            // bring up the memories warning.
            return (false);
        }

        protected bool BinauralAndDedicatedMusicConflictExists()
        {
            // Checked only when the feature is supported binaurally, and both sides are read at
            // the same preset index. Example: if preset 2 is dedicated music on the left but not
            // on the right, the result is true; when both or neither are dedicated music it is
            // false.
            if ((FeatureSupportedSide == FittingSide.Binaural))
            {
                bool leftIsDedicatedMusic = PresetUtils.IsDedicatedMusicPreset(State.LeftContext.FittingInstrument.VirtualHearingAid, State.CurrentPresetIndex);
                bool rightIsDedicatedMusic = PresetUtils.IsDedicatedMusicPreset(State.RightContext.FittingInstrument.VirtualHearingAid, State.CurrentPresetIndex);
                if (leftIsDedicatedMusic != rightIsDedicatedMusic)
                {
                    return true; // one of the presets is dedicated music, the other is not
                }
            }
            return false;
        }
        //bool BinauralAndDedicatedMusicConflictExists()

        protected virtual bool IsMusicFineTuningNotSupported()
        {
            // The base never hides music fine tuning; an override returning true makes
            // UpdateLowerContent show the music message when no circuit or memory warning takes
            // priority.
            return false;
        }

        /// <summary>
        /// Overrides returning true swap the text-block warnings for the dedicated incompatibility
        /// views.
        /// </summary>
        protected virtual bool UseNonGraphCircuitIncompatibleView { get { return false; } }
        protected virtual bool UseNonGraphMemoryIncompatibleView { get { return false; } }
        
        protected void UpdateLowerContent()
        {
            // Warnings are ranked: circuits first, then memories, then music fine tuning, then the
            // normal content. Example: in binaural mode with incompatible circuits and music fine
            // tuning unsupported, only the circuits message is shown.
            bool binauralAndCircuitsAreIncompatible = BinauralAndCircuitsAreIncompatible();
            bool binauralAndMemoriesAreIncompatible = BinauralAndMemoriesAreIncompatible();
            bool isMusicFineTuningNotSupported = IsMusicFineTuningNotSupported();
            if (binauralAndCircuitsAreIncompatible == true)
            {
                if (UseNonGraphCircuitIncompatibleView)
                {
                    FittingScreenViewModel.LowerContent = _nonFittingGraphCircuitsIncompatibleContent;
                }
                else
                {
                    FittingScreenViewModel.LowerContent = _circuitsIncompatibleContent;
                }
            }
            else if (binauralAndMemoriesAreIncompatible == true)
            {
                if (UseNonGraphMemoryIncompatibleView)
                {
                    FittingScreenViewModel.LowerContent = _nonFittingGraphMemoriesIncompatibleContent;
                }
                else
                {
                    FittingScreenViewModel.LowerContent = _memoriesIncompatibleContent;
                }
            }
            else if (isMusicFineTuningNotSupported == true)
            {
                FittingScreenViewModel.LowerContent = _musicFineTuningNotSupportedContent;
            }
            else
            {
                FittingScreenViewModel.LowerContent = _lowerContent;
            }

            // Set on every call, so the lower area is marked visible even when the chosen content
            // is null.
            FittingScreenViewModel.IsLowerContentVisible = true;

            return;
        }//void UpdateLowerContent()

        /// <summary>
        /// Empty hook called after side, memory, enabled and environment changes and when the
        /// real-time presentation changes; derived graph screens override it.
        /// </summary>
        protected virtual void RefreshCurrentFittingGraphType()
        {
        }//void RefreshCurrentFittingGraphType()

        protected virtual void AutoCenterGraphs()
        {
        }

        /// <summary>
        /// Hides the two non-matching sub-directors before showing the matching one and skips any
        /// that are null; a side other than Binaural, Left or Right changes nothing.
        /// </summary>
        protected virtual void EnforceSideRules()
        {
            switch (State.CurrentSide)
            {
                case FittingSide.Binaural:
                    if (RightDirector != null)
                    {
                        RightDirector.Hide();
                    }
                    if (LeftDirector != null)
                    {
                        LeftDirector.Hide();
                    }
                    if (BinauralDirector != null)
                    {
                        BinauralDirector.Show();
                    }
                    break;

                case FittingSide.Left:
                    if (RightDirector != null)
                    {
                        RightDirector.Hide();
                    }
                    if (BinauralDirector != null)
                    {
                        BinauralDirector.Hide();
                    }
                    if (LeftDirector != null)
                    {
                        LeftDirector.Show();
                    }
                    break;

                case FittingSide.Right:
                    if (LeftDirector != null)
                    {
                        LeftDirector.Hide();
                    }
                    if (BinauralDirector != null)
                    {
                        BinauralDirector.Hide();
                    }
                    if (RightDirector != null)
                    {
                        RightDirector.Show();
                    }
                    break;
            }
            return;
        }//void EnforceSideRules()

        protected Director LeftDirector
        {
            get
            {
                return (m_LeftDirector);
            }
            set
            {
                m_LeftDirector = value;
            }
        }

        protected Director RightDirector
        {
            get
            {
                return (m_RightDirector);
            }
            set
            {
                m_RightDirector = value;
            }
        }

        protected BinauralDirectorType BinauralDirector
        {
            get
            {
                return (m_BinauralDirector);
            }
            set
            {
                m_BinauralDirector = value;
            }
        }

        /// <summary>
        /// Sub-directors are switched first. When circuits are incompatible the data context
        /// depends on the side (none in binaural mode, one per ear otherwise), so the view model is
        /// deactivated, chosen again and reactivated.
        /// </summary>
        void State_SideChanged(object sender, System.EventArgs e)
        {
            EnforceSideRules();

            if (AreCircuitsIncompatible() == true)
            {
                DeActivateCurrentViewModel();
                RefreshCurrentDataContext();
                ActivateCurrentViewModel();
            }

            UpdateLowerContent();
            RefreshCurrentFittingGraphType();
            return;
        }//void State_SideChanged(object sender, System.EventArgs e)

        void State_MemoryChanged(int memoryIndex, FittingSide side)
        {
            // Keeps the real-time capture manager on State.CurrentPresetIndex rather than the
            // memoryIndex argument, and writes only when the two indices differ.
            if (State.FittingDataManager.RealTimeCaptureManager.CurrentMemoryIndex != State.CurrentPresetIndex)
            {
                State.FittingDataManager.RealTimeCaptureManager.CurrentMemoryIndex = State.CurrentPresetIndex;
            }
            UpdateRealTimeCaptureSide();
            UpdateLowerContent();
            RefreshCurrentFittingGraphType();
            return;
        }//void State_MemoryChanged(int memoryIndex, FittingSide side)

        void State_CurrentMemoryEnabledChanged(object sender, System.EventArgs e)
        {
            UpdateLowerContent();
            RefreshCurrentFittingGraphType();
            return;
        }//void State_CurrentMemoryEnabledChanged(object sender, System.EventArgs e)

        private void State_CurrentMemoryEnvironmentChanged(object sender, System.EventArgs e)
        {
            UpdateLowerContent();
            RefreshCurrentFittingGraphType();
            return;
        }

        /// <summary>
        /// Splits the change into a pre step that rebuilds the data contexts and a post hook for
        /// derived classes; the pre step always runs first.
        /// </summary>
        protected override void InstrumentChanged(object sender, SideEventArgs e)
        {
            OnPreInstrumentChanged(sender, e);

            OnPostInstrumentChanged(sender, e);
            return;
        }//void InstrumentChanged(object sender, SideEventArgs e)

        void RealTimePresentationMediator_RealTimeViewPresentedChanged(object sender, System.EventArgs e)
        {
            RefreshCurrentFittingGraphType();
            AutoCenterGraphs();
            return;
        }//void RealTimePresentationMediator_RealTimeViewPresentedChanged(object sender, System.EventArgs e)

        /// <summary>
        /// Records the supported side seen at the last refresh or instrument change.
        /// </summary>
        void UpdateDataContextCriteriaForReset()
        {
            _supportedSide = State.SupportedSide;
        }//void UpdateDataContextCriteriaForReset()

        protected virtual void OnPreInstrumentChanged(object sender, System.EventArgs e)
        {
            // Dropping the cache makes the next refresh build new service providers and view
            // models for the new instrument. While the screen is showing that happens at once;
            // while it is hidden it waits for the next Show or CurrentViewModel read.
            _DataContexts = null;

            if (IsShowing == true)
            {
                RefreshCurrentDataContext();
                ActivateCurrentViewModel();
                UpdateLowerContent();
            }

            UpdateDataContextCriteriaForReset();
            return;
        }//void OnPreInstrumentChanged(object sender, System.EventArgs e)

        protected override void InstrumentChanging(object sender, SideEventArgs e)
        {
            // Deactivates the current view model before the instrument is replaced;
            // OnPreInstrumentChanged then drops the cache that holds it.
            DeActivateCurrentViewModel();
            return;
        }//void InstrumentChanging(object sender, SideEventArgs e)

        protected virtual void OnPostInstrumentChanged(object sender, System.EventArgs e)
        {
        }//void OnPostInstrumentChanged(object sender, System.EventArgs e)

        public override void Dispose()
        {
            // Each manager is disposed only if its lazy property created it, and the field is
            // cleared so that a second Dispose skips it.
            if (_visualCuesMediatorManager != null)
            {
                _visualCuesMediatorManager.Dispose();
                _visualCuesMediatorManager = null;
            }
            if (_multicurveVisualCuesMediatorManager != null)
            {
                _multicurveVisualCuesMediatorManager.Dispose();
                _multicurveVisualCuesMediatorManager = null;
            }
            // The composite is held by reference and may be shared with a director that copied it;
            // its own Dispose removes its binaural-instrument handler at most once, guarded by its
            // flag.
            _fittingScreenViewComposite?.Dispose();
            // The lower content is disposed only when it implements IDisposable.
            if (_lowerContent != null)
            {
                (_lowerContent as System.IDisposable)?.Dispose();
            }
            base.Dispose();
        }//void Dispose()

        /// <summary>
        /// Lazily enumerated, so nothing runs until the sequence is iterated, and it is empty until
        /// the first data context refresh. The order is the current-memory provider if active, then
        /// left, then right.
        /// </summary>
        internal IEnumerable<DataContextServiceProvider> GetActiveServiceProviders()
        {
            if (_DataContexts == null)
            {
                yield break;
            }

            DataContextServiceProvider currentMemoryIndexServiceProvider = FittingScreenViewModel.CurrentMemoryIndexProvider as DataContextServiceProvider;
            if (currentMemoryIndexServiceProvider != null && currentMemoryIndexServiceProvider.IsActive == true)
            {
                yield return (currentMemoryIndexServiceProvider);
            }

            DataContextServiceProvider serviceProviderLeft = null;
            DataContextServiceProvider serviceProviderRight = null;

            // A side with no cached entry leaves its provider null, and that side is skipped
            // below.
            DataContextAndAssociatedServiceProvider copy = _DataContexts.GetValue(FittingSide.Left);
            if (copy != null)
            {
                serviceProviderLeft = copy.ServiceProvider;
            }
            copy = _DataContexts.GetValue(FittingSide.Right);
            if (copy != null)
            {
                serviceProviderRight = copy.ServiceProvider;
            }

            // Return the monaural providers.  If the left provider
            // is the same provider as the right one (i.e. Ear A)
            // only return one instance of it.
            if (serviceProviderLeft != null && serviceProviderLeft.IsActive == true)
            {
                yield return serviceProviderLeft;
                if (serviceProviderLeft == serviceProviderRight)
                {
                    yield break;
                }
            }

            // Reached when the left provider is null, inactive or a different instance; a shared
            // provider that is inactive fails this test as well.
            if (serviceProviderRight != null && serviceProviderRight.IsActive == true)
            {
                yield return serviceProviderRight;
            }

            yield break;
        }//IEnumerable<DataContextServiceProvider> GetActiveServiceProviders()

        /// <summary>
        /// Set together with _CurrentDataContext by RefreshCurrentDataContext, and null in binaural
        /// mode when circuits are incompatible.
        /// </summary>
        protected DataContextServiceProvider CurrentServiceProvider
        {
            get;
            private set;
        }

        /// <summary>
        /// After the cache has been dropped, the next read rebuilds it, so this does not hand back
        /// the previous instrument's view model.
        /// </summary>
        protected object CurrentViewModel
        {
            get
            {
                if (_DataContexts == null)
                {
                    RefreshCurrentDataContext();
                }
                return (_CurrentDataContext);
            }
        }

        /// <summary>
        /// Chooses the view model and service provider for the current side, creating and caching a
        /// pair the first time each key is used.
        /// </summary>
        void RefreshCurrentDataContext()
        {
            // First Time Use
            if (_DataContexts == null)
            {
                _DataContexts = new Pair<DataContextAndAssociatedServiceProvider>();
            }

            // With incompatible circuits each ear gets its own pair, and binaural mode then has no
            // view model at all.
            if (AreCircuitsIncompatible() == true)
            {
                if (State.CurrentSide == FittingSide.Binaural)
                {
                    _CurrentDataContext = null;
                    CurrentServiceProvider = null;
                }
                else // Left or right context
                {
                    // The current side is reduced to a single ear with ForceMonaural, passing Left
                    // as the second argument, and that ear's entry is built on first use.
                    Side currentMonauralSide = SideConversions.ForceMonaural(State.CurrentSide, Side.Left);
                    DataContextAndAssociatedServiceProvider copy = _DataContexts[currentMonauralSide];
                    if (copy == null)
                    {
                        DataContextServiceProvider serviceProvider = CreateServiceProvider();
                        copy = new DataContextAndAssociatedServiceProvider
                        {
                            DataContext = CreateViewModel(serviceProvider),
                            ServiceProvider = serviceProvider
                        };
                        _DataContexts[currentMonauralSide] = copy;
                    }
                    _CurrentDataContext = copy.DataContext;
                    CurrentServiceProvider = copy.ServiceProvider;

                    // When the opposite ear already has a view model, that view model goes to
                    // CopySettingsFromOtherSideViewModel, so switching ears can carry settings
                    // over.
                    DataContextAndAssociatedServiceProvider otherCopy = _DataContexts[SideExtensions.GetOtherSide(currentMonauralSide)];
                    if (otherCopy != null && otherCopy.DataContext != null)
                    {
                        CopySettingsFromOtherSideViewModel(otherCopy.DataContext);
                    }
                }
            }
            else // We may be dealing with binaural circuits and showing the fitting graph.
            {
                // Compatible circuits: the lookup uses GetCurrentMonauralSide, while a newly built
                // pair is stored under State.SupportedSide.
                DataContextAndAssociatedServiceProvider copy = _DataContexts.GetValue(GetCurrentMonauralSide());
                if (copy == null)
                {
                    DataContextServiceProvider serviceProvider = CreateServiceProvider();
                    copy = new DataContextAndAssociatedServiceProvider
                    {
                        DataContext = CreateViewModel(serviceProvider),
                        ServiceProvider = serviceProvider
                    };
                    _DataContexts[State.SupportedSide] = copy;
                }
                _CurrentDataContext = copy.DataContext;
                CurrentServiceProvider = copy.ServiceProvider;
            }

            // Records the supported side used for this refresh.
            UpdateDataContextCriteriaForReset();
            return;
        }//void RefreshCurrentDataContext()

        /// <summary>
        /// Every provider is built on State and then given its services by AddServices, so a
        /// derived class registers services in one place for both ears.
        /// </summary>
        protected DataContextServiceProvider CreateServiceProvider()
        {
            DataContextServiceProvider dataContextServiceProvider = new DataContextServiceProvider(State);
            AddServices(dataContextServiceProvider);
            return (dataContextServiceProvider);
        }//DataContextServiceProvider CreateServiceProvider()

        /// <summary>
        /// Empty hooks that derived classes use to start and stop work on CurrentViewModel; Show,
        /// Hide, side changes and instrument changes call them around each refresh.
        /// </summary>
        protected virtual void ActivateCurrentViewModel()
        {
            return;
        }//void ActivateCurrentViewModel()

        protected virtual void DeActivateCurrentViewModel()
        {
            return;
        }//void DeActivateCurrentViewModel()

        protected virtual void CopySettingsFromOtherSideViewModel(object oldDataContext)
        {
            return;
        }//void CopySettingsFromOtherSideViewModel(object oldDataContext)

        /// <summary>
        /// The base returns null, so a screen that does not override this gets a null data context
        /// for every side.
        /// </summary>
        protected virtual object CreateViewModel(System.IServiceProvider serviceProvider)
        {
            return null;
        }

        protected virtual void AddServices(DataContextServiceProvider serviceProvider)
        {
            return;
        }//void AddServices(DataContextServiceProvider serviceProvider)

        /// <summary>
        /// The current side reduced to one ear through ForceMonaural, with Left as the second
        /// argument.
        /// </summary>
        protected Side GetCurrentMonauralSide()
        {
            return SideConversions.ForceMonaural(State.CurrentSide, Side.Left);
        }

        protected Side GetSupportedMonauralSide()
        {
            return SideConversions.ForceMonaural(State.SupportedSide, Side.Left);
        }

        /// <summary>
        /// Owns the screen view and its view model, which is exported from a fitting child
        /// container made by the controller, and replaces that view model when the model reports a
        /// binaural instrument change.
        /// </summary>
        private class FittingScreenViewComposite : System.IDisposable
        {
            public FittingScreenViewComposite(FittingModel model, ProFitFittingController controller)
            {
                _Model = model;
                _Controller = controller;
                // Subscribed here and removed only in Dispose, so the model's event keeps a
                // reference to this composite until it is disposed.
                _Model.FittingDataManager.BinauralInstrumentChanged += FittingDataManager_BinauralInstrumentChanged;

                FittingScreenView = new FittingScreenView();
                FittingScreenView.Margin = new Thickness(0, 0, 0, 0);

                DataContextServiceProvider serviceProvider = new DataContextServiceProvider(_Model);
                CompositionContainer container = _Controller.CreateFittingChildContainer(serviceProvider);
                // The view model is resolved from a child container built around a provider on the
                // model, and then bound as the view's DataContext.
                FittingScreenViewModel = container.GetExportedValue<FittingScreenViewModel>();
                FittingScreenViewModel.IsUpperContentVisible = true;
                FittingScreenViewModel.IsLowerContentVisible = true;
                FittingScreenViewModel.IsTopazFitting = true;
                FittingScreenView.DataContext = FittingScreenViewModel;
            }

            void FittingDataManager_BinauralInstrumentChanged(object sender, System.EventArgs e)
            {
                // A fresh container produces a new view model. The visibility flags, title and
                // both content areas are carried over, while the subtitle and tooltip are left for
                // the next Show.
                FittingScreenViewModel oldViewModel = FittingScreenViewModel;

                DataContextServiceProvider serviceProvider = new DataContextServiceProvider(_Model);
                CompositionContainer container = _Controller.CreateFittingChildContainer(serviceProvider);
                FittingScreenViewModel = container.GetExportedValue<FittingScreenViewModel>();
                FittingScreenViewModel.IsLowerContentVisible = oldViewModel.IsLowerContentVisible;
                FittingScreenViewModel.IsUpperContentVisible = oldViewModel.IsUpperContentVisible;
                FittingScreenViewModel.LowerContent = oldViewModel.LowerContent;
                FittingScreenViewModel.Title = oldViewModel.Title;
                FittingScreenViewModel.UpperContent = oldViewModel.UpperContent;
                FittingScreenViewModel.IsTopazFitting = true;
                FittingScreenView.DataContext = FittingScreenViewModel;

                // The new view model is activated before the old one is deactivated; if the old
                // one was inactive, the new one stays inactive too.
                FittingScreenViewModel.IsActive = oldViewModel.IsActive;
                oldViewModel.IsActive = false;
                return;
            }//void FittingDataManager_BinauralInstrumentChanged(object sender, System.EventArgs e)

            public FittingScreenView FittingScreenView
            {
                get;
                private set;
            }

            public FittingScreenViewModel FittingScreenViewModel
            {
                get;
                private set;
            }

            public void Dispose()
            {
                // Guarded so that the handler is removed at most once, even when several directors
                // sharing this composite dispose it.
                if (_IsDisposed)
                {
                    return;
                }
                _IsDisposed = true;
                _Model.FittingDataManager.BinauralInstrumentChanged -= FittingDataManager_BinauralInstrumentChanged;
                return;
            }//void Dispose()

            readonly FittingModel _Model;
            readonly ProFitFittingController _Controller;
            bool _IsDisposed;
        }//class FittingScreenViewComposite : System.IDisposable

        #region +-+                      FIELDS                            +-+

        /// <summary>
        /// Set after Initialize in the constructor; as a field of this class it cannot be reset by
        /// a derived class.
        /// </summary>
        bool _InitializedPrivate;

        /// <summary>
        /// None until the first data context refresh or instrument change records
        /// State.SupportedSide.
        /// </summary>
        FittingSide _supportedSide = FittingSide.None;
        VisualCuesMediatorManager _multicurveVisualCuesMediatorManager;
        VisualCuesMediatorManager _visualCuesMediatorManager;

        // Note that the "Private" keyword on these values means private to FittingScreenDirector,
        // not private to FittingMainDirector. If not it wouldn't work as expected.
        protected bool _PopulatedMainAppForm;
        FittingScreenViewComposite _fittingScreenViewComposite;
        /// <summary>
        /// Normal lower content, built once by CreateLowerContent on the first Show and disposed
        /// with the director if it implements IDisposable.
        /// </summary>
        FrameworkElement _lowerContent;
        TextBlock _circuitsIncompatibleContent;
        TextBlock _memoriesIncompatibleContent;
        TextBlock _musicFineTuningNotSupportedContent;
        /// <summary>
        /// Used instead of the text-block warnings when UseNonGraphCircuitIncompatibleView or
        /// UseNonGraphMemoryIncompatibleView is true.
        /// </summary>
        IncompatibleCircuitsView _nonFittingGraphCircuitsIncompatibleContent;
        IncompatibleMemoriesView _nonFittingGraphMemoriesIncompatibleContent;

        Director m_LeftDirector; // Null if not Monaural
        Director m_RightDirector; // Null if not Monaural.
        BinauralDirectorType m_BinauralDirector; // Null if not Binaural.
        object _CurrentDataContext;
        /// <summary>
        /// Static tables built once when the type is first used, so their strings are fetched from
        /// UITranslator at that moment; age groups missing from the tables give no subtitle or
        /// tooltip.
        /// </summary>
        static Dictionary<PatientAgeGroup, string> PediatricSubTitles = new Dictionary<PatientAgeGroup, string>
        {
            { PatientAgeGroup.InfantAgeGroup, UITranslator.GetString(ProFitStringKeys.UIMessages_Infant) },
            { PatientAgeGroup.PediatricAgeGroup, UITranslator.GetString(ProFitStringKeys.UIMessages_Pediatric) },
            { PatientAgeGroup.GeriatricAgeGroup, UITranslator.GetString(ProFitStringKeys.UIMessages_Geriatric) }
        };
        static Dictionary<PatientAgeGroup, string> PediatricSubTitleToolTips = new Dictionary<PatientAgeGroup, string>
        {
            { PatientAgeGroup.InfantAgeGroup, UITranslator.GetString(ProFitStringKeys.UIMessages_AudiogramSelectedShowsPatientIsInfantAgeGroupAgeGroupSelectionCanBeChangedOnTheFittingSummaryScreen) },
            { PatientAgeGroup.PediatricAgeGroup, UITranslator.GetString(ProFitStringKeys.UIMessages_AudiogramSelectedShowsPatientIsPediatricAgeGroupAgeGroupSelectionCanBeChangedOnTheFittingSummaryScreen) },
            { PatientAgeGroup.GeriatricAgeGroup, UITranslator.GetString(ProFitStringKeys.UIMessages_AudiogramSelectedShowsPatientIsGeriatricAgeGroupAgeGroupSelectionCanBeChangedOnTheFittingSummaryScreen) }
        };

        /// <summary>
        /// Keeps a view model together with the provider it was created from, so the two are always
        /// selected together.
        /// </summary>
        protected class DataContextAndAssociatedServiceProvider
        {
            public object DataContext
            {
                get; set;
            }

            public DataContextServiceProvider ServiceProvider
            {
                get; set;
            }
        }
        /// <summary>
        /// One entry per ear; null until RefreshCurrentDataContext runs, and reset to null by
        /// OnPreInstrumentChanged.
        /// </summary>
        protected Pair<DataContextAndAssociatedServiceProvider> _DataContexts;

        #endregion
    }//class FittingScreenDirector : FittingDirector
}//namespace ProFit.Application.Main.Directors
