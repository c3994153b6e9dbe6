/*
 * Edits the device guide tips by wrapping each facade tip in a view model whose callback marks the
 * tab dirty. On apply, the tips are copied back to the facade by position. Restore rebuilds the
 * facade's tips and then re-wraps them.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public class DeviceGuideTabViewModel : TabViewModelBase
    {
        private readonly DeviceGuideTabUserPreferencesFacade _deviceGuideTabUserPreferencesFacade;

        private IEnumerable<DeviceGuideTabTipForSuccessViewModel> _tipsForSuccess;
        
        public DeviceGuideTabViewModel(UserPreferencesViewModel parent) : base(parent)
        {
            _deviceGuideTabUserPreferencesFacade = new DeviceGuideTabUserPreferencesFacade();

            Initialize();
        }

        public override UserPreferenceTab UserPreferenceType => UserPreferenceTab.DeviceGuideTips;
        public override string DisplayName => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.layoutDisplayName_DeviceGuideTab);
        
        public override bool ApplyChanges()
        {
            // The view models were built in facade order, so index i matches the facade tip at i.
            var viewModels = TipsForSuccess.ToList();

            for (var i = 0; i < viewModels.Count; i++)
            {
                _deviceGuideTabUserPreferencesFacade.TipsForSuccess.ElementAt(i).Text = viewModels[i].Text;
                _deviceGuideTabUserPreferencesFacade.TipsForSuccess.ElementAt(i).Include = viewModels[i].Include;
            }

            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);
            return true;
        }

        public void Initialize()
        {
            // ToList materializes the wrappers once; a lazy Select would make new instances on
            // each enumeration, and edits would be lost.
            TipsForSuccess = _deviceGuideTabUserPreferencesFacade.TipsForSuccess
                .Select(tip => new DeviceGuideTabTipForSuccessViewModel(tip.Text, tip.Include, tip.DefaultText)
                {
                    OnValueChangedAction = () => { IsDirty = true; }
                })
                .ToList();
        }

        public override void RestoreToDefaults()
        {
            // The facade tips are rebuilt first, so Initialize wraps the new ones.
            _deviceGuideTabUserPreferencesFacade.RebuildTipsForSuccess();
            Initialize();
        }

        public IEnumerable<DeviceGuideTabTipForSuccessViewModel> TipsForSuccess
        {
            get { return _tipsForSuccess; }
            set { SetProperty(ref _tipsForSuccess, value, "TipsForSuccess"); }
        }

        internal void OnTipTextChanged()
        {
            IsDirty = true;
        }
    }
}
