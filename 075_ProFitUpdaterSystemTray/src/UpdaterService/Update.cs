using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    /// <summary>
    /// An update manifest as the updater Web API returns it.
    /// </summary>
    public class Update : IUpdate
    {
        public string Description { get; set; }

        public UpdateFile[] Files { get; set; }

        public Guid Id { get; set; }

        public bool Mandatory { get; set; }

        public bool RequiresUser { get; set; }

        public string Title { get; set; }

        public UpdateType UpdateType { get; set; }

        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }

        /// <summary>
        /// The version as text, as it is stored for the available and the skipped version.
        /// </summary>
        [JsonIgnore]
        public string VersionAsString
        {
            get { return Version?.ToString(); }
        }

        /// <summary>
        /// The size of all files of the update, in megabytes.
        /// </summary>
        public static string GetUpdateByteSizeText(Update update)
        {
            long bytes = update.Files?.Sum(file => file.Size) ?? 0;
            return string.Format(CultureInfo.CurrentCulture, "{0:N1} MB", bytes / (1024.0 * 1024.0));
        }
    }
}
