/*
 * Declares a disposable settings contract that raises a change event and exposes a cloud email
 * address and two flags.
 */
using System;
using System.ComponentModel;

namespace ProFit.Framework.Configuration
{
    public interface IAppSettingsManager : IDisposable
    {
        event PropertyChangedEventHandler ApplicationSettingChanged;

        string LastLoggedCloudEmailAddress { get; set; }

        bool IsCloudRemoteCareViewExpanded { get; set; }

        bool IsAutomaticTelehearLoginEnabled { get; set; }
    }
}
