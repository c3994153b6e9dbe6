/*
 * Decides once, while constructing, whether cloud remote programming is supported, and then tracks
 * whether the user has enabled it. Support needs the UI configuration feature, an office system
 * that is neither offline nor launched standalone, and, when a second UI configuration feature is
 * on, a true answer from the cloud data service fetched synchronously. Only a supported provider
 * creates a preferences facade and follows its change event, so the enabled flag mirrors the user
 * preference and raises IsCloudRemoteProgrammingEnabledChanged on each real change.
 */
using System;

using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Cloud
{
    public class CloudFeatureAvailabilityProvider : ICloudFeatureAvailabilityProvider
    {
        /// <summary>
        /// Stays null when unsupported, so in that case OnEnableRemoteCloudProgrammingChanged is
        /// never attached.
        /// </summary>
        private readonly GeneralTabUserPreferencesFacade _generalTabUserPreferencesFacade;
        private bool _isCloudRemoteProgrammingEnabled;

        public CloudFeatureAvailabilityProvider(ICloudDataService cloudDataService)
        {
            // All three conditions must hold; for example, a standalone launch leaves support
            // false whatever the cloud flag says.
            IsCloudRemoteProgrammingSupported = UIConfigurationManager
                .SupportsUIConfigurationFeature(UIConfigurationFeature.RemoteCloudProgramming)
                && !OfficeSystem.OfficeSystemRoot.Instance.IsInOfflineMode
                && !OfficeSystem.OfficeSystemRoot.Instance.IsLaunchedAsStandalone;

            if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.GallaVikSSO))
            {
                // The cloud query can only narrow support. Because && short-circuits, the service
                // is not called at all when support is already false.
                IsCloudRemoteProgrammingSupported = IsCloudRemoteProgrammingSupported &&
                                                    GetCloudRemoteProgrammingSupportedViaCloudFeatureFlag(cloudDataService);
            }

            // The preference is read only when supported, and again at each change of it; otherwise
            // enabled stays false and no facade is created.
            if (IsCloudRemoteProgrammingSupported)
            {
                _generalTabUserPreferencesFacade = new GeneralTabUserPreferencesFacade();
                _generalTabUserPreferencesFacade.EnableRemoteCloudProgrammingChanged += OnEnableRemoteCloudProgrammingChanged;

                // This goes through the private setter, so a true preference raises the changed
                // event during construction, before any outside handler can be attached. Callers
                // should read the current value after construction.
                IsCloudRemoteProgrammingEnabled = _generalTabUserPreferencesFacade.EnableRemoteCloudProgramming;
            }
        }

        public event EventHandler IsCloudRemoteProgrammingEnabledChanged;

        public bool IsCloudRemoteProgrammingSupported { get; }

        public bool IsCloudRemoteProgrammingEnabled
        {
            get => _isCloudRemoteProgrammingEnabled;
            private set
            {
                // The event fires only when the value actually flips; assigning an equal value is
                // silent.
                if (_isCloudRemoteProgrammingEnabled != value)
                {
                    _isCloudRemoteProgrammingEnabled = value;
                    IsCloudRemoteProgrammingEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void OnEnableRemoteCloudProgrammingChanged()
        {
            // The handler rereads the value from the facade, because the event carries none.
            IsCloudRemoteProgrammingEnabled = _generalTabUserPreferencesFacade.EnableRemoteCloudProgramming;
        }

        private bool GetCloudRemoteProgrammingSupportedViaCloudFeatureFlag(ICloudDataService cloudDataService)
        {
            try
            {
                // Blocks the constructing thread until the async query completes. Any exception is
                // logged and counted as unsupported, so a failing endpoint disables the feature
                // instead of failing construction.
                return AsyncHelper.RunSync(cloudDataService.GetIsGallaVikSSOSupportedAsync);
            }
            catch (Exception ex)
            {
                ProFit.Framework.Components.BasicLogManager.GetLogger(GetType()).Error("Error getting result from GallaVikSSO cloud feature flag endpoint", ex);
                return false;
            }
        }
    }
}
