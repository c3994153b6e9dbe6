/*
 * Backs a toggle button that links or unlinks memories through each side's preset linking feature,
 * in either two-way or one-way style. SetActive gathers one feature per side into _linkingFeatures
 * and subscribes to linking and preference events. SetInactive detaches them and clears the pair,
 * so the two calls must alternate. The command reads the current state, derives a new style and
 * linked value from the user preference, writes them to presets inside one event transaction, and
 * records tracking data. Position-changed and preference events keep IsMemoryLinked,
 * MemoryLinkingStyle and the checked state current in bindings.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Input;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;
using System.ComponentModel.Composition;
using System.Linq;
using System;
using ProFit.Application.FittingViews.Memories;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.CommonViewModels
{    
    /// <summary>
    /// Marked NonShared for MEF, so each import gets its own instance with its own subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LinkedMemoryButtonViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Holds the feature for each side while active. It is null before SetActive and after
        /// SetInactive, which IsMemoryLinked checks for.
        /// </summary>
        private Pair<IPresetLinkingFeature> _linkingFeatures;
        private GeneralTabUserPreferencesFacade _generalTabFacade;
        /// <summary>
        /// Created on the first read of LinkMemoryCommand and null until then, hence the
        /// null-conditional in OnSideChanged.
        /// </summary>
        private DelegateCommand _LinkMemoryCommand;

        /// <summary>
        /// Binaural means both sides are explicitly enabled, so by default linking is applied to
        /// every side the loop visits.
        /// </summary>
        private FittingSide _linkingExplicitlyEnabledSide = FittingSide.Binaural;

        #region Constructors

        /// <summary>
        /// MEF Constructor
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public LinkedMemoryButtonViewModel(IFittingViewModelContext context)
            : base(context)
        {
            _generalTabFacade = new GeneralTabUserPreferencesFacade();
        }

        protected override void SetActive()
        {
            base.SetActive();

            // Every subscription made here is removed in SetInactive. Activating twice without
            // deactivating would attach the handlers twice.
            _generalTabFacade.EnableOneWayMemoryLinkingChanged += GeneralUserPreferences_EnableOneWayMemoryLinkingChanged;

            // A fresh pair is made on each activation, filled only for the sides the iterator
            // visits.
            _linkingFeatures = new Pair<IPresetLinkingFeature>(null, null);
            foreach (Side currentSide in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Assumes each visited side has an instrument whose virtual hearing aid exposes
                // the preset linking feature. The result is not null-checked before subscribing.
                _linkingFeatures[currentSide] = Instruments[currentSide].VirtualHearingAid.GetComponent<IPresetLinkingFeature>();
                _linkingFeatures[currentSide].IsOneWayPresetLinkingActive.PositionChanged += IsOneWayPresetLinkingActive_PositionChanged;

                foreach (var preset in _linkingFeatures[currentSide].FeaturePresets)
                {
                    // Each preset's linked flag is watched, so the button refreshes whenever any
                    // preset's link state changes.
                    preset.IsPresetLinked.PositionChanged += IsPresetLinked_PositionChanged;
                }
            }

            // The features are now available, so the bound values are re-read.
            OnPropertyChanged(nameof(IsMemoryLinked));
            OnPropertyChanged(nameof(MemoryLinkButtonShouldBeChecked));

            OnPropertyChanged(nameof(MemoryLinkingStyleFromPreferences));
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            _generalTabFacade.EnableOneWayMemoryLinkingChanged -= GeneralUserPreferences_EnableOneWayMemoryLinkingChanged;

            foreach (FittingSide currentSide in SupportedSide.GetSingleSideIterator())
            {
                _linkingFeatures[currentSide].IsOneWayPresetLinkingActive.PositionChanged -= IsOneWayPresetLinkingActive_PositionChanged;


                foreach (var preset in _linkingFeatures[currentSide].FeaturePresets)
                {
                    preset.IsPresetLinked.PositionChanged -= IsPresetLinked_PositionChanged;
                }
            }

            // From here on IsMemoryLinked reports false until the next activation.
            _linkingFeatures = null;
        }
        #endregion // Constructors

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
          
            OnPropertyChanged(nameof(IsMemoryLinked));
            OnPropertyChanged(nameof(MemoryLinkButtonShouldBeChecked));
        }

        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            // Lets bound controls re-query CanExecuteLinkMemory after a side change.
            _LinkMemoryCommand?.FireCanExecuteChanged();
        }

        #region Commands

        /// <summary>
        /// Gets a command which will toggle the linking of memories.
        /// </summary>
        public ICommand LinkMemoryCommand
        {
            get
            {
                if (_LinkMemoryCommand == null)
                    _LinkMemoryCommand = new DelegateCommand(ExcuteLinkMemory, CanExecuteLinkMemory);

                return _LinkMemoryCommand;
            }
        }

        private bool CanExecuteLinkMemory(object obj)
        {
            // Always true, so the guard in ExcuteLinkMemory never stops execution.
            return true;
        }

        /// <summary>
        /// Only sides intersecting this value have their presets rewritten by the command.
        /// </summary>
        internal FittingSide LinkingExplicitlyEnabledSide
        {
            set => SetProperty(ref _linkingExplicitlyEnabledSide, value);
            get => _linkingExplicitlyEnabledSide;
        }

        private void ExcuteLinkMemory(object obj)
        {
            if (!CanExecuteLinkMemory(obj))
                return;

            try
            {
                // The finally block restores the cursor even if linking or tracking throws.
                ApplicationCursorManager.SetCursor(CursorType.Wait);

                // Holds initial linked preset state before we toggle it
                var memoryCurrentlyLinked = IsMemoryLinked;
                bool memoryLinked = false;
                // The undo text follows the preference, not the style the instrument currently
                // has.
                var undoText = MemoryLinkingStyleFromPreferences == MemoryLinkingStyle.OneWay ?
                    UITranslator.GetString(ProFitStringKeys.LinkedMemoryPage_ActionText_LinkedOneWay) :
                    UITranslator.GetString(ProFitStringKeys.LinkedMemoryPage_ActionText_LinkedTwoWay);

                // The using declaration keeps the transaction open until the end of the try block,
                // so the style and preset writes below fall under one MemoryLinking transaction
                // for the current side.
                using var eventTransactionForCurrentSide = EventTransactionManager.CreateEventTransactionForFittingSide(
                    new EventTransactionContext(TransactionType.MemoryLinking) { UndoText = undoText }, CurrentSide);

                // With one-way linking enabled the click cycles through states. Linked two-way
                // becomes linked one-way. Linked one-way switches to two-way and unlinks. Unlinked
                // two-way becomes linked one-way. Unlinked one-way matches no branch, so the style
                // stays and memoryLinked stays false.
                if (_generalTabFacade.EnableOneWayMemoryLinking)
                {
                    if (memoryCurrentlyLinked && MemoryLinkingStyle == MemoryLinkingStyle.OneWay)
                    {
                        // Currently one way, disable linked presets                        
                        SetInstrumentLinkingStyle(MemoryLinkingStyle.TwoWay);
                        memoryLinked = false;
                    }
                    else if (memoryCurrentlyLinked && MemoryLinkingStyle == MemoryLinkingStyle.TwoWay)
                    {
                        // Currently two way, enable one way
                        SetInstrumentLinkingStyle(MemoryLinkingStyle.OneWay);
                        memoryLinked = true;
                    }
                    else if (!memoryCurrentlyLinked && MemoryLinkingStyle == MemoryLinkingStyle.TwoWay)
                    {
                        // Currently unlinked in two way, turn on one way
                        SetInstrumentLinkingStyle(MemoryLinkingStyle.OneWay);
                        memoryLinked = true;
                    }
                }
                else
                {
                    // With one-way linking off, the click simply inverts the linked state and
                    // leaves the style untouched.
                    memoryLinked = !memoryCurrentlyLinked;
                }

                // The one-way preference writes all supported sides; otherwise only the current
                // side is written. For example, with the preference off, CurrentSide Left and
                // LinkingExplicitlyEnabledSide Binaural, only left presets change.
                foreach (FittingSide currentSide in _generalTabFacade.EnableOneWayMemoryLinking ? SupportedSide.GetSingleSideIterator() : CurrentSide.GetSingleSideIterator())
                {
                    SideHelper sideHelper = new SideHelper(currentSide);

                    if (sideHelper.DoesSideIntersect(LinkingExplicitlyEnabledSide))
                    {
                        // Perform linking operation on this side
                        foreach (IPresetLinkingFeaturePreset preset in _linkingFeatures[currentSide].FeaturePresets.Where(preset => preset.IsPresetLinked.Enabled))
                        {
                            // Reached only for presets whose linked flag is enabled; the others
                            // keep their position.
                            preset.IsPresetLinked.Position = memoryLinked;
                        }
                    }
                }

                // Track Memory Linking
                if (IsMemoryLinked)
                {
                    // IsMemoryLinked is read after the writes, so tracking records the resulting
                    // state for the current side, not the state captured at the start.
                    TrackData.TrackMemoryLinked("All", MemoryLinkingStyle == MemoryLinkingStyle.OneWay);
                }
                else
                {
                    TrackData.TrackMemoryUnlinked("All", MemoryLinkingStyle == MemoryLinkingStyle.OneWay);
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }

        private void SetInstrumentLinkingStyle(MemoryLinkingStyle style)
        {
            // Sets the style on both entries of the pair, so MemoryLinkingStyle, which reads only
            // the first, matches every side.
            foreach (var linkingFeature in _linkingFeatures)
            {
                linkingFeature.IsOneWayPresetLinkingActive.Position = style == MemoryLinkingStyle.OneWay;
            }

            OnPropertyChanged(nameof(MemoryLinkButtonShouldBeChecked));
        }

        private void IsPresetLinked_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(IsMemoryLinked));
            OnPropertyChanged(nameof(MemoryLinkButtonShouldBeChecked));
        }

        private void IsOneWayPresetLinkingActive_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // Raises only MemoryLinkingStyle. When the command changes the style,
            // SetInstrumentLinkingStyle raises MemoryLinkButtonShouldBeChecked itself.
            OnPropertyChanged(nameof(MemoryLinkingStyle));
        }

        private void GeneralUserPreferences_EnableOneWayMemoryLinkingChanged()
        {
            // A preference change can flip both the preference style and the checked-state rule,
            // so both are raised.
            OnPropertyChanged(nameof(MemoryLinkingStyleFromPreferences));
            OnPropertyChanged(nameof(MemoryLinkButtonShouldBeChecked));
        }

        #endregion // Commands

        #region Properties

        public bool IsMemoryLinked
        {
            get
            {
                // True when any side of CurrentSide has at least one linked preset index. The null
                // check sits inside the lambda, so an inactive view gives false.
                return CurrentSide.GetSingleSideIterator().Any((side) => _linkingFeatures != null && _linkingFeatures[side].GetLinkedPresetIndexes().Any());
            }
        }

        public MemoryLinkingStyle MemoryLinkingStyle
        {
            get
            {
                // Reads only the first feature of the pair. SetInstrumentLinkingStyle writes every
                // feature, so both sides carry the same style when it is changed through the
                // command.
                var memoryLinkingFeature = _linkingFeatures.Enumerate().First();
                if (!memoryLinkingFeature.IsOneWayPresetLinkingActive.Position)
                {
                    return MemoryLinkingStyle.TwoWay;
                }
                else
                {
                    return MemoryLinkingStyle.OneWay;
                }
            }
        }

        public MemoryLinkingStyle MemoryLinkingStyleFromPreferences
        {
            get
            {
                if (_generalTabFacade.EnableOneWayMemoryLinking)
                {
                    return MemoryLinkingStyle.OneWay;
                }
                else
                {
                    return MemoryLinkingStyle.TwoWay;
                }
            }
        }

        public bool MemoryLinkButtonShouldBeChecked
        {
            get
            {
                // With the one-way preference, the button shows the one-way style whether or not
                // any preset is linked; otherwise it shows whether any preset is linked. For
                // example, a one-way preference with an instrument in two-way style and linked
                // presets gives unchecked.
                if (MemoryLinkingStyleFromPreferences == MemoryLinkingStyle.OneWay)
                {
                    if (MemoryLinkingStyle == MemoryLinkingStyle.OneWay)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return IsMemoryLinked;
                }
            }
        }
        #endregion // Properties
    }
}
