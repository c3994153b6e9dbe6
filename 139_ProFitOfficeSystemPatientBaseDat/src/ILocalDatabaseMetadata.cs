/*
 * Read-only description of one database on a local SQL Server; ILocalSqlServerMetadata keys these
 * by string in LocalSqlServerDatabases and returns one from GetActiveDatabase.
 */
using System;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public interface ILocalDatabaseMetadata
    {
        string DatabaseName { get; }

        int DatabaseId { get; }

        DateTime? CreateDate { get; }

        double? DatabaseSizeInMB { get; }

        bool? IsCloudEnabled { get; }

        DbStatus DatabaseStatus { get; }

        DateTime? LastModifiedDate { get; }

        string WebAdminComputerFriendlyName { get; }
    }
}
