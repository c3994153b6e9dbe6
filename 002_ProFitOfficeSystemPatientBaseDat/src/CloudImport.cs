/*
 * Copies users, database settings, fitting preferences and recent-client entries from an
 * IPbDataProvider into the target database, one stored-procedure call per item. RunImport fills
 * the user-conflict dictionary, fetches provider data, then runs each stage in a fixed order,
 * checking IsCancelled before every stage. Each Import* method loops over one provider collection,
 * raises a progress event, and hands the item to an Insert* method that builds SqlParameters for
 * ExecuteImportProcedure. A failing item is logged and added to ImportErrors, and the loop moves
 * on. The shared _userConflicts dictionary decides in InsertUser whether a user is skipped,
 * renamed or re-roled, and in GetUserIdForTargetDb which id other records get.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public class CloudImport : ImportEngine
    {
         /// <summary>
         /// Keyed by IUserConflictData.Id.ToString(). Lookups use user.SourceId and
         /// Guid.ToString(), and the dictionary uses the default string comparer, so matching needs
         /// the exact same text form. The dictionary is never cleared, so a second RunImport on the
         /// same instance adds the same keys again.
         /// </summary>
         Dictionary<string, IUserConflictData> _userConflicts = new Dictionary<string, IUserConflictData>();

        /// <summary>
        /// This method kicks off the import process
        /// </summary>
        /// <param name="userId">The userId of the user performing the import - used for the LastModfiedBy</param>
        public override void RunImport(Guid userId)
        {
            // Every later step casts Provider to IPbDataProvider, so this guard turns a wrong
            // provider into one ArgumentException up front instead of an InvalidCastException in a
            // later stage.
            if (this.Provider == null || !(this.Provider is IPbDataProvider))
            {
                throw new ArgumentException("The import data provider is null or not of the correct type. It needs to be of type IPbDataProvider");
            }
            if (!IsCancelled)
            {
                // Runs before FetchData, so the provider must expose UserConflicts before
                // fetching. It must also precede every stage that calls InsertUser or
                // GetUserIdForTargetDb, or no ids would be remapped.
                BuildUserConflictDictionary();
            }

            if (!IsCancelled)
            {
               Provider.FetchData();
            }

            if (!IsCancelled)
            {
                ImportDatabaseSettings();
            }

            if (!IsCancelled)
            {
                // Users are imported before fitting preferences and recent-client entries, whose
                // user ids are remapped through the same conflict dictionary.
                ImportUsers();
            }

            if (!IsCancelled)
            {
                ImportFittingPreferences();
            }

            if (!IsCancelled)
            {
                ImportClients();
            }

            if (!IsCancelled)
            {
                ImportClientsRecent();
            }

            if (!IsCancelled)
            {
                // Runs only when no stage was cancelled.
                OptimizeDatabase();
            }
        }

        private void ImportUsers()
        {
            var users = ((IPbDataProvider) Provider).Users;
            // A null collection skips the stage silently; an empty one raises no progress events.
            if (users == null)
            {
                return;
            }

            int importCnt = 0;
            int totalCnt = ((IPbDataProvider)Provider).Users.Count;

            foreach (IPbUser user in ((IPbDataProvider)Provider).Users)
            {
                // Checked once per item, so cancelling stops the stage mid-way and leaves the rest
                // of the items unattempted; RunImport then skips every later stage as well.
                if (IsCancelled)
                {
                    return;
                }

                try
                {
                    // importCnt is raised before the insert, so failed items are counted too; with
                    // 3 users the events carry (3,1), (3,2), (3,3).
                    OnImportProgress(new ImportProgressEventArgs(ImportEvent.ImportUsers, totalCnt, ++importCnt));
                    InsertUser(user);
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, not the stack trace. Catching here
                    // keeps one bad user from stopping the others.
                    BasicLogManager.GetLogger(typeof(CloudImport)).Error(string.Format(System.Globalization.CultureInfo.InvariantCulture, "PB CloudImport.ImportUsers(): Error importing user with id = {0}. Message = {1}",
                        user.SourceId, ex.Message));
                    ImportErrors.AddError(user);
                }
            }
        }

        private void ImportDatabaseSettings()
        {
            if (((IPbDataProvider) Provider).DatabaseSettings == null)
            {
                return;
            }

            int importCnt = 0;
            int totalCnt = ((IPbDataProvider)Provider).DatabaseSettings.Count;

            foreach (IPbDatabaseSetting pbDatabaseSetting in ((IPbDataProvider)Provider).DatabaseSettings)
            {
                if (IsCancelled)
                {
                    return;
                }

                try
                {
                    OnImportProgress(new ImportProgressEventArgs(ImportEvent.ImportDatabaseSettings, totalCnt, ++importCnt));
                    InsertDatabaseSetting(pbDatabaseSetting);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(typeof(CloudImport)).Error(string.Format(System.Globalization.CultureInfo.InvariantCulture, "PB ImportEngine.ImportDatabaseSettings(): Error importing database setting with name = {0}. Message = {1}",
                        pbDatabaseSetting.SettingName, ex.Message));
                    ImportErrors.AddError(pbDatabaseSetting);
                }
            }
        }

        private void ImportClientsRecent()
        {
            if (((IPbDataProvider) Provider).ClientsRecents == null)
            {
                return;
            }

            int importCnt = 0;
            int totalCnt = ((IPbDataProvider)Provider).ClientsRecents.Count;

            foreach (IPbClientsRecent clientsRecent in ((IPbDataProvider)Provider).ClientsRecents)
            {
                if (IsCancelled)
                {
                    return;
                }

                try
                {
                    OnImportProgress(new ImportProgressEventArgs(ImportEvent.ImportClientsRecent, totalCnt, ++importCnt));
                    InsertClientsRecent(clientsRecent);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(typeof(CloudImport)).Error(string.Format(System.Globalization.CultureInfo.InvariantCulture, "PB ImportEngine.ImportClientsRecent(): Error importing recent client entry for user id = {0}. Message = {1}",
                        clientsRecent.UserId, ex.Message));
                    ImportErrors.AddError(clientsRecent);
                }
            }
        }

        private void ImportFittingPreferences()
        {
            if (((IPbDataProvider) Provider).FittingPreferences == null)
            {
                return;
            }

            int importCnt = 0;
            int totalCnt = ((IPbDataProvider) Provider).FittingPreferences.Count;

            foreach (IPbFittingPreference fittingPreference in ((IPbDataProvider)Provider).FittingPreferences)
            {
                if (IsCancelled)
                {
                    return;
                }

                try
                {
                    OnImportProgress(new ImportProgressEventArgs(ImportEvent.ImportFittingPreferences, totalCnt, ++importCnt));
                    InsertFittingPreference(fittingPreference);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(typeof(CloudImport)).Error(string.Format(System.Globalization.CultureInfo.InvariantCulture, "PB ImportEngine.ImportFittingPreferences(): Error importing preference data for user id = {0}. Message = {1}",
                        fittingPreference.UserId, ex.Message));
                    ImportErrors.AddError(fittingPreference);
                }
            }
        }

        private void InsertUser(IPbUser user)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // determine what kind of import to do for users based on UserSource or ConflictType
            if (_userConflicts.ContainsKey(user.SourceId))
            {
                // A conflict entry exists for this source id, so the import follows the conflict's
                // rules instead of a plain copy.
                IUserConflictData userConflict = _userConflicts[user.SourceId];
                // Returning here calls no procedure at all. GetUserIdForTargetDb then sends
                // references to this user to the conflict's RemoteId.
                if (userConflict.UserSource == UserSource.Cloud)
                {
                    // keep the local one, skip this import of the user
                    return;
                }
                // If User Source = PB, keep the PB version
                parameters.Add(new SqlParameter { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = new Guid(user.SourceId)  });
                parameters.Add(new SqlParameter { ParameterName = "password", SqlDbType = SqlDbType.NVarChar, Value = user.Password});
                parameters.Add(new SqlParameter { ParameterName = "firstName", SqlDbType = SqlDbType.NVarChar, Value = user.FirstName}); 
                parameters.Add(new SqlParameter { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = user.LastName});
                parameters.Add(new SqlParameter { ParameterName = "eulaSigned", SqlDbType = SqlDbType.Bit, Value = user.EulaSigned });
                parameters.Add(new SqlParameter { ParameterName = "active", SqlDbType = SqlDbType.Bit, Value = user.Active });
                // The modifier id is remapped too, so an edit by a skipped cloud-sourced user
                // points at that user's RemoteId.
                parameters.Add(new SqlParameter { ParameterName = "lastModifiedBy", SqlDbType = SqlDbType.UniqueIdentifier, Value = GetUserIdForTargetDb(user.LastModifiedBy) });
                parameters.Add(new SqlParameter { ParameterName = "lastModifiedDate", SqlDbType = SqlDbType.DateTime, Value = user.LastModifiedDate });

                // Only a Username conflict keeps the incoming role; Email, Both or any other
                // conflict type falls to the else branch.
                if (userConflict.ConflictType == ConflictType.Username)
                {
                    // keep both users, but bring in the PB user's role
                    parameters.Add(new SqlParameter { ParameterName = "role", SqlDbType = SqlDbType.SmallInt, Value = user.Role });
                }
                else
                {
                    // Everybody else gets SupportUsers as their role - this one line handles the admin, cloud admin and support user roles
                    parameters.Add(new SqlParameter { ParameterName = "role", SqlDbType = SqlDbType.SmallInt, Value = PatientBaseRole.SupportUser });
                }

                // Example: an Email conflict stores NewUsername with role SupportUser, while a
                // Username conflict keeps both the original username and the incoming role.
                if (userConflict.ConflictType == ConflictType.Email || userConflict.ConflictType == ConflictType.Both)
                {
                    parameters.Add(new SqlParameter{ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = userConflict.NewUsername});
                }
                else
                {
                    parameters.Add(new SqlParameter{ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = user.Username});
                }
            }
            else
            {
                // new Guid throws FormatException on a source id that is not a GUID string, and
                // ArgumentNullException on null. ImportUsers catches these and records the user as
                // an error.
                parameters.Add(new SqlParameter { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = new Guid(user.SourceId) });
                parameters.Add(new SqlParameter { ParameterName = "password", SqlDbType = SqlDbType.NVarChar, Value = user.Password });
                parameters.Add(new SqlParameter { ParameterName = "firstName", SqlDbType = SqlDbType.NVarChar, Value = user.FirstName }); 
                parameters.Add(new SqlParameter { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = user.LastName });
                parameters.Add(new SqlParameter { ParameterName = "eulaSigned", SqlDbType = SqlDbType.Bit, Value = user.EulaSigned });
                parameters.Add(new SqlParameter { ParameterName = "active", SqlDbType = SqlDbType.Bit, Value = user.Active });
                parameters.Add(new SqlParameter { ParameterName = "lastModifiedBy", SqlDbType = SqlDbType.UniqueIdentifier, Value = GetUserIdForTargetDb(user.LastModifiedBy) });
                parameters.Add(new SqlParameter { ParameterName = "lastModifiedDate", SqlDbType = SqlDbType.DateTime, Value = user.LastModifiedDate });
                parameters.Add(new SqlParameter { ParameterName = "role", SqlDbType = SqlDbType.SmallInt, Value = user.Role });
                parameters.Add(new SqlParameter { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = user.Username });
            }

            // Both branches send the same ten parameters in the same order; only the values of
            // role and username differ between them.
            ExecuteImportProcedure("usp_PbImportUser", parameters);
        }

        private void InsertDatabaseSetting(IPbDatabaseSetting pbDatabaseSetting)
        {
            // The comparison lowercases the name first, so "MachineId" or "MACHINEID" is skipped
            // as well; a null SettingName throws here and is recorded as an error by
            // ImportDatabaseSettings.
            if (pbDatabaseSetting.SettingName.ToLowerInvariant() == "machineid")
            {
                // use the machine ID from the target database
                return;
            }

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter { ParameterName = "settingName", SqlDbType = SqlDbType.NVarChar, Value = pbDatabaseSetting.SettingName   });

            // Optional values are added only when present, so a setting may reach
            // usp_PbImportDatabaseSetting with settingName alone; the parameter is missing rather
            // than sent as DBNull.
            if (pbDatabaseSetting.StringValue != null)
            {
                parameters.Add(new SqlParameter { ParameterName = "StringValue", SqlDbType = SqlDbType.NVarChar, Value = pbDatabaseSetting.StringValue});
            }

            if (pbDatabaseSetting.IntValue != null)
            {
                // IntValue is nullable; .Value unwraps it only after the null check above.
                parameters.Add(new SqlParameter { ParameterName = "IntValue", SqlDbType = SqlDbType.Int, Value = pbDatabaseSetting.IntValue.Value });
            }

            if (pbDatabaseSetting.Description != null)
            {
                parameters.Add(new SqlParameter { ParameterName = "Description", SqlDbType = SqlDbType.NVarChar, Value = pbDatabaseSetting.Description});
            }

            ExecuteImportProcedure("usp_PbImportDatabaseSetting", parameters);
        }

        private void InsertClientsRecent(IPbClientsRecent clientsRecent)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The entry id and client id are passed through unchanged; only the user id is
            // remapped.
            parameters.Add(new SqlParameter { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = clientsRecent.Id });
            parameters.Add(new SqlParameter { ParameterName = "clientId", SqlDbType = SqlDbType.UniqueIdentifier, Value = clientsRecent.ClientId });
            // Maps a cloud-sourced conflicting user to its RemoteId, so the entry attaches to that
            // id instead of the skipped user's id.
            parameters.Add(new SqlParameter {ParameterName = "userId", SqlDbType = SqlDbType.UniqueIdentifier, Value = GetUserIdForTargetDb(clientsRecent.UserId)});
            parameters.Add(new SqlParameter { ParameterName = "useDate", SqlDbType = SqlDbType.DateTime, Value = clientsRecent.UseDate });

            ExecuteImportProcedure("usp_PbImportClientsRecent", parameters);
        }

        private void InsertFittingPreference(IPbFittingPreference fittingPreference)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter{ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = fittingPreference.Id  });
            // moduleId is sent as NVarChar while the ids around it are UniqueIdentifier.
            parameters.Add(new SqlParameter { ParameterName = "moduleId", SqlDbType = SqlDbType.NVarChar, Value = fittingPreference.ModuleId   });
            parameters.Add(new SqlParameter { ParameterName = "userId", SqlDbType = SqlDbType.UniqueIdentifier, Value = GetUserIdForTargetDb(fittingPreference.UserId)});
            // PreferenceData is sent as text under the parameter name blobData.
            parameters.Add(new SqlParameter { ParameterName = "blobData", SqlDbType = SqlDbType.NVarChar, Value = fittingPreference.PreferenceData   });

            ExecuteImportProcedure("usp_PbImportFittingPreference", parameters);
        }

        private void BuildUserConflictDictionary()
        {
            if (((IPbDataProvider) Provider).UserConflicts != null)
            {
                foreach (IUserConflictData userConflictData in  ((IPbDataProvider)Provider).UserConflicts)
                {
                    // Dictionary.Add throws ArgumentException on a repeated Id. Nothing here
                    // catches it, so a duplicate conflict entry ends RunImport before any data is
                    // fetched.
                    _userConflicts.Add(userConflictData.Id.ToString(), userConflictData);
                }
            }
        }

        /// <summary>
        /// Returns the conflict's RemoteId only when the id has a conflict entry whose UserSource
        /// is Cloud; every other id comes back unchanged. Example: id A with a Cloud conflict whose
        /// RemoteId is B yields B for every user, preference or recent entry that references A.
        /// Called before BuildUserConflictDictionary runs, it returns its input as is.
        /// </summary>
        protected override Guid GetUserIdForTargetDb(Guid userId)
        {
            if (_userConflicts.ContainsKey(userId.ToString()))
            {
                IUserConflictData userConflict = _userConflicts[userId.ToString()];
                if (userConflict.UserSource == UserSource.Cloud)
                {
                    return userConflict.RemoteId;
                }
            }

            return userId;
        }
    }
}
