/*
 * Runs an import against a local target. RunImport checks the provider, records the importing
 * user, has the provider fetch its data, imports the clients, and then optionally optimizes the
 * database, checking the cancel flag before each stage. Its GetUserIdForTargetDb override makes
 * the importing user the last modifier of every imported record.
 */
using System;
using Microsoft.Data.SqlClient;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

public class LocalImport : ImportEngine
{
    Guid _userId = Guid.NewGuid();

    public override void RunImport(Guid userId)
    {
        if (Provider == null)
            throw new ArgumentException("The import data provider is null or not of the correct type.");

        _userId = userId;

        if (!IsCancelled)
        {
            BasicLogManager.GetLogger(typeof(LocalImport)).Info("PB LocalImport.FetchData() Have the provider get the data for import.");
            Provider.FetchData();
        }

        if (!IsCancelled)
            ImportClients();

        if (!IsCancelled && OptimizeDatabaseAfterImport)
            OptimizeDatabase();
    }

    protected override Guid GetUserIdForTargetDb(Guid sourceUserId)
    {
        return _userId;
    }
}
