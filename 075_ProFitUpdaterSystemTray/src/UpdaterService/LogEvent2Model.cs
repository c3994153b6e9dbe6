/*
 * Carries one update event as read-only values that the constructor sets once and that never
 * change. Nothing is checked, so nulls and empty strings pass through as given.
 */
using System;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    /// <summary>
    /// An update event as it is posted to the updater Web API.
    /// </summary>
    public class LogEvent2Model
    {
        /// <summary>
        /// Twelve of the fourteen parameters are strings in a fixed order, so swapping two still
        /// compiles. Named arguments keep calls correct.
        /// </summary>
        public LogEvent2Model(string clientID2, Guid updateID, string machineName, string country, string eventName,
            string application, string version, string manufacturer, string targetAudience, string locale,
            string modalityName, string modalityLocale, string osVersion, byte osPlatform)
        {
            ClientID2 = clientID2;
            UpdateID = updateID;
            MachineName = machineName;
            Country = country;
            EventName = eventName;
            Application = application;
            Version = version;
            Manufacturer = manufacturer;
            TargetAudience = targetAudience;
            Locale = locale;
            ModalityName = modalityName;
            ModalityLocale = modalityLocale;
            OSVersion = osVersion;
            OSPlatform = osPlatform;
        }

        public string ClientID2 { get; }

        public Guid UpdateID { get; }

        public string MachineName { get; }

        public string Country { get; }

        public string EventName { get; }

        public string Application { get; }

        public string Version { get; }

        public string Manufacturer { get; }

        public string TargetAudience { get; }

        public string Locale { get; }

        public string ModalityName { get; }

        public string ModalityLocale { get; }

        public string OSVersion { get; }

        /// <summary>
        /// The platform is held in a single byte, so only values from 0 to 255 fit.
        /// </summary>
        public byte OSPlatform { get; }
    }
}
