/*
 * Extends the data provider with lists of users, user conflicts, database settings, recent-client
 * records and fitting preferences, so an import carries more than clients and their actions.
 */
using System.Collections.Generic;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbDataProvider : IDataProvider
    {
        List<IUserConflictData> UserConflicts { get; set; }

        List<IPbUser> Users { get; set; }

        List<IPbDatabaseSetting> DatabaseSettings { get; set; }

        List<IPbClientsRecent> ClientsRecents { get; set; }

        List<IPbFittingPreference> FittingPreferences { get; set; }
    }
}
