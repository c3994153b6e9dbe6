/*
 * Backs the display menu popup, which lists real-time display options. Activation subscribes to
 * memory index, memory environment and display option change events, and fetches the option list
 * from the real-time provider. Deactivation frees that list, clears it and removes every handler,
 * so SetActive and SetInactive must stay paired. Memory changes raise IsCurrentMemorySetToMusic,
 * and display option changes are passed on to each option through FireUserPrefsChanged.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.AdjustmentBinding;
using PRINOZO.VirtualFitting.Features;
using System;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Undo;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System.ComponentModel.Composition;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.RealTime
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DisplayMenuViewModel : AdjustmentFittingViewModel, IDisplayOptionsInfoProvider
    {
        private readonly IRealTimeProvider _realTimeProvider;
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
        private readonly IMemoryEnvironmentProvider _memoryEnvironmentProvider;

        [ImportingConstructor]
        public DisplayMenuViewModel(IRealTimeProvider realTimeProvider, IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider, IMemoryEnvironmentProvider memoryEnvironmentProvider) : base(context)
        {
            _realTimeProvider = realTimeProvider;
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            _memoryEnvironmentProvider = memoryEnvironmentProvider;
        }

        protected override void SetActive()
        {
            base.SetActive();
            // Both memory events only raise IsCurrentMemorySetToMusic, because its getter reads
            // the current memory index and the instruments' presets.
            _currentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            // The options are fetched before the change handler is attached, so the handler's loop
            // already has a list to walk when the first event arrives.
            DisplayOptions = _realTimeProvider.DisplayManager_GetDisplayOptions();
            _realTimeProvider.DisplayManager_SoundViewDisplayOptionsChanged += OnSoundViewDisplayOptionsChanged;
            // DisplayOptions has a private setter without notification, so this raise is what
            // makes bindings pick up the new list.
            OnPropertyChanged("DisplayOptions");
        }

        protected override void SetInactive()
        {
            // The provider's options are freed first, then the handler is removed and the list
            // cleared. After this, DisplayOptions stays null until the next activation.
            _realTimeProvider.DisplayManager_FreeDisplayOptions();
            _realTimeProvider.DisplayManager_SoundViewDisplayOptionsChanged -= OnSoundViewDisplayOptionsChanged;
            DisplayOptions = null;
            _currentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            base.SetInactive();
        }

        private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsCurrentMemorySetToMusic");
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsCurrentMemorySetToMusic");
        }

        /// <summary>
        /// Gets whether the currently selected memory is set to Music
        /// </summary>
        public bool IsCurrentMemorySetToMusic
        {
            get
            {
                // True when any instrument seen from CurrentSide has a dedicated music preset at
                // the current memory index. False when none do, or when no instrument is in view.
                return Instruments.ViewFrom(CurrentSide).Any(fi => PresetUtils.IsDedicatedMusicPreset(fi.VirtualHearingAid, _currentMemoryIndexProvider.CurrentMemoryIndex));
            }
        }

        private void OnSoundViewDisplayOptionsChanged(object o, EventArgs e)
        {
            // DisplayOptions is null outside activation, so the loop is skipped then.
            if (DisplayOptions != null)
            {
                foreach (var displayOption in DisplayOptions)
                {
                    // Each option is told separately, and the list itself is not replaced.
                    displayOption.FireUserPrefsChanged();
                }
            }
        }

        #region Display Setup
        #region Data and Display OBjects
        public string PopupLabel
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DisplayMenu_PopupLabel);
            }
        }

        public IEnumerable<DisplayOptionInfo> DisplayOptions { get; private set; }

        #endregion
        #endregion

        #region Common Reference
        /// <summary>
        /// Set by the owner. The close command sets its DisplayMenuIsOpen to false, and throws if
        /// this was never assigned.
        /// </summary>
        public RealTimeControlViewModel RealTimeControlVM { get; set; }
        #endregion

        #region Commands
        private DelegateCommand _closeDisplayMenuPopup;
        public DelegateCommand CloseDisplayPopupCommand
        {
            get
            {
                if (_closeDisplayMenuPopup is null)
                {
                    _closeDisplayMenuPopup = new DelegateCommand((param) =>
                    {
                        RealTimeControlVM.DisplayMenuIsOpen = false;
                    });
                }
                return _closeDisplayMenuPopup;
            }
        }
        #endregion

    }

}
