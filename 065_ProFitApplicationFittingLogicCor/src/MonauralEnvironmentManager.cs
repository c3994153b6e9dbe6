/*
 * Keeps one instrument's environments-feature option, which moves channel gains below maximum
 * stable gain on an environment change, equal to the user's auto gain adjust preference. The
 * manager holds at most one adapter at a time. Binding disposes the old adapter and creates a new
 * one only when the instrument has a virtual hearing aid with an environments feature. The adapter
 * applies the preference once, then again on each change event, until disposed.
 */
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Environments;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System;
using System.Diagnostics.CodeAnalysis;
using ProFit.RemoteProgramming.Data;

namespace ProFit.Application.FittingLogicCore
{
    public class MonauralEnvironmentManager : IDisposable
    {
        private MonauralEnvironmentSettingsAdapter? _adapter;

        public void BindToInstrument(IFittingInstrument instrument)
        {
            // Unbinding first ensures a rebind never leaves an earlier adapter still subscribed to
            // preference changes.
            UnbindFromInstrument();

            // When the instrument has no suitable feature, the manager stays unbound.
            if (MonauralEnvironmentSettingsAdapter.TryCreate(instrument, out var adapter))
            {
                _adapter = adapter;
            }
        }

        public void Dispose()
        {
            UnbindFromInstrument();
        }

        private void UnbindFromInstrument()
        {
            _adapter?.Dispose();
            // Clearing the field makes repeated unbinds and Dispose calls harmless.
            _adapter = null;
        }
    }

    // It has knowledge about UserSettings so it should not live in the virtual code
    public class MonauralEnvironmentSettingsAdapter : IDisposable
    {
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly GeneralTabUserPreferencesFacade _userPreferences;

        private MonauralEnvironmentSettingsAdapter(IEnvironmentsFeature environmentsFeature, GeneralTabUserPreferencesFacade userPreferences)
        {
            _environmentsFeature = environmentsFeature;
            _userPreferences = userPreferences;
            // The current preference is applied before subscribing, so the feature is correct from
            // creation on.
            UpdateEnvironmentsServiceSetting();
            _userPreferences.ApplyAutoGainAdjustChanged += UserPreferences_ApplyAutoGainAdjustChanged;
        }

        /// <summary>
        /// Returns false with a null adapter when the instrument has no virtual hearing aid or no
        /// environments feature. Otherwise it builds a fresh preferences facade for the new
        /// adapter.
        /// </summary>
        public static bool TryCreate(IFittingInstrument fittingInstrument, [NotNullWhen(true)] out MonauralEnvironmentSettingsAdapter? adapter)
        {
            adapter = null;

            if (fittingInstrument.VirtualHearingAid == null)
            {
                return false;
            }

            var environmentsFeature = fittingInstrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            if (environmentsFeature == null)
            {
                return false;
            }

            adapter = new MonauralEnvironmentSettingsAdapter(environmentsFeature, new GeneralTabUserPreferencesFacade());
            return true;
        }

        private void UpdateEnvironmentsServiceSetting()
        {
            _environmentsFeature.MoveChannelGainsBelowMaxStableGainOnEnvironmentChange = _userPreferences.ApplyAutoGainAdjust;
        }

        private void UserPreferences_ApplyAutoGainAdjustChanged()
        {
            UpdateEnvironmentsServiceSetting();
        }

        public void Dispose()
        {
            // Removes the only subscription, so the feature no longer follows preference changes.
            _userPreferences.ApplyAutoGainAdjustChanged -= UserPreferences_ApplyAutoGainAdjustChanged;
        }
    }
}
