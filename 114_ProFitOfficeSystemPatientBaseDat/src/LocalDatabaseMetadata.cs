/*
 * Holds facts about one local database as settable properties: name, numeric id and status, plus
 * optional creation date, size in megabytes, cloud flag and last-modified date. It also holds a
 * friendly computer name. The nullable ones may stay unset.
 */
namespace ProFit.OfficeSystem.PatientBase.Data
{
    using System;
    using ProFit.OfficeSystem.PatientBase.Data.Common;
    using Zenrovio.PatientBase.Sync.Service.Interface;

    /// <summary>
    /// Represents the metadata about a local PatientBase database.
    /// </summary>
    public class LocalDatabaseMetadata : ILocalDatabaseMetadata
    {
        public string DatabaseName { get; set; }

        public int DatabaseId { get; set; }

        public DateTime? CreateDate { get; set; }

        public double? DatabaseSizeInMB { get; set; }

        public bool? IsCloudEnabled { get; set; }

        public DateTime? LastModifiedDate { get; set; }

        public DbStatus DatabaseStatus { get; set; }

        public string WebAdminComputerFriendlyName { get; set; }
    }
}
