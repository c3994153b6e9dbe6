/*
 * Defines a source of import data: a connection string, a database kind, a client list, per-client
 * reads of client and action records, and a progress event. In the ProHear32 implementation,
 * FetchData fills ClientList with ids, and GetClientData and GetActionsForClient then read each
 * client from those ids.
 */
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IDataProvider
    {
        string ConnectionString { get; set;}

        DatabaseType DatabaseType { get; set; }

        List<object> ClientList { get; set; }

        IPbClient GetClientData(object clientId);

        List<IPbActionData> GetActionsForClient(IPbClient client);

        void FetchData();

        event EventHandler<ImportProgressEventArgs> ImportProgress;
    }
}
