/*
 * Exposes the current region, country, target audience and locale as read-only strings for
 * consumers to read.
 */
using ProFit.OfficeSystem;
using System;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public interface ITargetAudienceLocaleProvider
    {
        String Region { get; }
        String Country { get; }
        String TargetAudience { get; }
        String Locale { get; }
    }    
}
