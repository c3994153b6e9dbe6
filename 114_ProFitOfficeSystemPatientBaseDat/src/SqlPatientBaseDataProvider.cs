/*
 * Implements the patient-base data provider over SQL Server stored procedures. Each public method
 * logs its call, builds a typed SqlParameter list, runs one procedure through the inherited
 * ExecuteStoredProcedure, ExecuteNonQuery or ExecuteScalar helpers, and maps the returned rows
 * into client, user, action, statistics or setting objects. Personal fields such as phones,
 * addresses, email, social security number and birth date are encrypted with EncryptForStorage on
 * the way in and decrypted on the way out, and action blobs are compressed before writing and
 * inflated after reading. The encryption service and the company record it depends on are loaded
 * lazily on first use by Initialize, which reads usp_LoadCompanyData over a separate connection.
 * Many calls forward a session token, which Login obtains from usp_Login after hashing the
 * password itself.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using Microsoft.Data.SqlClient;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Properties;

using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.PatientBase.Sync.Service.Interface;

using static System.FormattableString;

#endregion

namespace ProFit.OfficeSystem.PatientBase.Data
{
    /// <summary>
    /// Keeps no per-call state apart from the lazily loaded encryption data, so one instance can
    /// serve many calls. The connection string set by either constructor lives in the inherited
    /// ConnectionString property. IsDatabaseAvailable and LoadEncryptionInfo read it directly
    /// because they open their own SqlConnection instead of going through the helpers.
    /// </summary>
    public class SqlPatientBaseDataProvider : PatientBaseDataAccessBase, IPatientBaseDataProvider
    {
        /// <summary>
        /// Created by Initialize from the loaded encryption info and reached only through the
        /// DataEncryptionService property, which runs Initialize while this field is still null.
        /// </summary>
        private DataEncryptionService _encryptionServiceProvider;
        /// <summary>
        /// Company record read from usp_LoadCompanyData. It stays null when that procedure does not
        /// return exactly one table. In that case CompanyId and EncryptionKey run Initialize again
        /// on every read and fall back to Guid.Empty or an empty string.
        /// </summary>
        private IEncryptionInfo _encryptionInfo;

        /// <summary>
        /// Uses the given connection string unchanged. Nothing is read from configuration, and no
        /// encryption data is loaded until a member first needs it.
        /// </summary>
        public SqlPatientBaseDataProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public SqlPatientBaseDataProvider()
        {
            // The base string is a composite format whose placeholders 0 to 3 receive, in order,
            // the instance name, the database name, the account username and the account password.
            // The password is stored Base64-encoded and is decrypted here with a key decoded from
            // the assembly resources. Formatting uses the invariant culture, and ";Encrypt=False"
            // is appended after formatting rather than being part of the configured base string.
            this.ConnectionString = string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, PatientBaseConfigServiceClient.ActiveDatabaseName, PatientBaseConfigServiceClient.AccountUsername, PatientBaseSecurityServiceClient.DecryptFromBase64String(PatientBaseConfigServiceClient.AccountPassword, Convert.FromBase64String(Properties.Resources.EncryptionKey))) + ";Encrypt=False";
        }

        /// <summary>
        /// Loads the company record on first read. It returns Guid.Empty when no record was found
        /// instead of throwing. A database failure inside Initialize still surfaces as the
        /// exception that LoadEncryptionInfo throws.
        /// </summary>
        public Guid CompanyId
        {
            get
            {
                if (_encryptionInfo == null) this.Initialize();

                if (_encryptionInfo != null)
                    return _encryptionInfo.Id;
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Same lazy load as CompanyId. It yields an empty string when usp_LoadCompanyData returned
        /// no single table.
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                if (_encryptionInfo == null) this.Initialize();

                if (_encryptionInfo != null)
                    return _encryptionInfo.EncryptionKey;
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Every hash, encrypt and decrypt call in this class goes through here, so the first such
        /// call pays for the usp_LoadCompanyData round trip. After Initialize has run, the service
        /// exists even when the company record was missing, because it is built from whatever
        /// LoadEncryptionInfo returned, null included. This path therefore does not fetch the
        /// record again.
        /// </summary>
        private DataEncryptionService DataEncryptionService
        {
            get
            {
                if (_encryptionServiceProvider == null) this.Initialize();

                return _encryptionServiceProvider;
            }
        }

        /// <summary>
        /// Probes reachability by opening and closing a raw connection. It returns true on success
        /// and false only for the two SQL error numbers tested below. Every other failure is logged
        /// and rethrown, so callers must handle exceptions as well as a false result.
        /// </summary>
        public bool IsDatabaseAvailable()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.IsDatabaseAvailable()", null);

            using (SqlConnection cn = new SqlConnection(this.ConnectionString))
            {
                try
                {
                    cn.Open();

                    BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Info("PB SqlPatientBaseDataProvider.IsDatabaseAvailable().  Connection, connection string input was successfully opened.", null);
                    return true;
                }
                catch (SqlException sqlEx)
                {
                    // Only the first entry in the error collection decides the outcome. An
                    // exception whose matching number appears only in a later entry falls through
                    // and is rethrown as unexpected.
                    if (sqlEx.Errors.Count > 0)
                    {
                        if (sqlEx.Errors[0].Number == 18456 || // 18456 == login failed
                            sqlEx.Errors[0].Number == 233) // 233 == connection "provider" error
                        {
                            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Info(Invariant($"PB SqlPatientBaseDataProvider.IsDatabaseAvailable(). Logon failed, that's okay, assuming DB has not been hardened yet.  Error# = {sqlEx.Errors[0].Number}."), null);
                            return false;
                        }
                    }

                    // The text "<None>" stays in the log message when SQL Server supplied no error
                    // entries at all.
                    string errorNumberInfo = "<None>";
                    if (sqlEx.Errors.Count > 0)
                    {
                        errorNumberInfo = sqlEx.Errors[0].Number.ToString(CultureInfo.InvariantCulture);
                    }

                    BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Error("PB SqlPatientBaseDataProvider.IsDatabaseAvailable(). Caught an unexpected SqlException.  Error# = " + errorNumberInfo + ".  Message = " + sqlEx.Message, null);
                    throw;
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Error("PB SqlPatientBaseDataProvider.IsDatabaseAvailable(). Caught an unexpected Exception. Message = " + ex.Message, null);
                    throw;
                }
                finally
                {
                    // Close runs only when Open reached the Open state. The surrounding using
                    // block still disposes the connection on every path, including the rethrow
                    // paths.
                    if (cn.State == ConnectionState.Open)
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Hashes the password with the company's encryption service before sending it, so the
        /// first Login on a new instance also loads the company record. Any exception is swallowed
        /// and becomes LoginData.FailedLogin, whether it comes from hashing, the procedure, row
        /// parsing or the settings reads. A result without exactly one table is not an exception:
        /// the method still returns LoginData with hasUserAuthenticated false, the default flags
        /// and the database settings.
        /// </summary>
        public ILoginData Login(string username, string password)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.Login() - username = " + username, null);

            try
            {
                string hashPassword = DataEncryptionService.HashPassword(password);
                List<SqlParameter> parms = new List<SqlParameter>() 
                { 
                    new SqlParameter() { ParameterName = "username", SqlDbType = SqlDbType.VarChar, Value = username },
                    new SqlParameter() { ParameterName = "password", SqlDbType = SqlDbType.VarChar, Value = hashPassword }
                };

                Guid userId = Guid.Empty; // UserId returned by the login stored procedure
                // Starts as the enum's zero value, which LoginData receives when no user table
                // came back. Together with the defaults below, an unauthenticated result still
                // shows both dialogs and hides the patients taskbar unless the stored settings say
                // otherwise.
                PatientBaseRole role = (PatientBaseRole)0;
                Guid sessionToken = Guid.Empty;
                bool hasUserAuthenticated = false;
                bool eulaSigned = false;
                bool showCloudDialog = true;
                bool showWelcomeDialog = true;
                bool showRdcPatientsTaskbar = false;
                Guid databaseId = Guid.Empty;

                using (DataSet loginResult = new DataSet())
                {
                    // The existing comment's rule depends on table count only. Zero tables and two
                    // or more tables are both treated as "not authenticated", with no error
                    // raised.
                    this.ExecuteStoredProcedure("usp_Login", parms, loginResult);

                    // User was successfully authenticated if a table was returned
                    if (loginResult.Tables.Count == 1)
                    {
                        // When there is exactly one table but zero rows, Rows[0] throws. The outer
                        // catch turns that into FailedLogin rather than an unauthenticated
                        // LoginData.
                        var row = loginResult.Tables[0].Rows[0];

                        // UserId and SessionToken must hold GUID text. DBNull prints as an empty
                        // string, so new Guid throws and the login ends as FailedLogin. Role is
                        // parsed with ignoreCase, so either a member name in any casing or a
                        // numeric string is accepted, and an unknown name throws.
                        userId = new Guid(row["UserId"].ToString());
                        sessionToken = new Guid(row["SessionToken"].ToString());
                        role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString(), true);

                        // A missing, DBNull or unparseable EULASigned value leaves eulaSigned
                        // false instead of failing the login. Convert.ToBoolean accepts the
                        // "True"/"False" text that a bit column prints as.
                        try { eulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture); } catch { }

                        // If we couldn't get the user Id... no good
                        if (userId != Guid.Empty && sessionToken != Guid.Empty)
                        {
                            // PatientsExist is read only once the user counts as authenticated.
                            // Otherwise the taskbar flag keeps its false default, and a bad value
                            // there is ignored the same way as EULASigned.
                            hasUserAuthenticated = true;

                            try { showRdcPatientsTaskbar = Convert.ToBoolean(row["PatientsExist"].ToString(), CultureInfo.InvariantCulture); } catch { }
                        }
                    }
                }

                // These settings are read whether or not authentication succeeded.
                // SetShowCloudDialog and SetShowWelcomeDialog store them as integers, so the value
                // goes through Convert.ToInt32 first. A stored 0 gives 0 and then false; any
                // non-zero number such as 1 gives true. A null result keeps the default of true.
                object showCloudSetting = this.GetDatabaseSetting("ShowCloudDialog");
                if (showCloudSetting != null)
                {
                    showCloudDialog = Convert.ToBoolean(Convert.ToInt32(showCloudSetting, CultureInfo.InvariantCulture));
                }

                object showWelcomeSetting = this.GetDatabaseSetting("ShowWelcomeDialog");
                if (showWelcomeSetting != null)
                {
                    showWelcomeDialog = Convert.ToBoolean(Convert.ToInt32(showWelcomeSetting, CultureInfo.InvariantCulture));
                }

                // DatabaseId must be GUID text when present. Anything else throws, and the whole
                // login is then reported as FailedLogin even when the user row was valid.
                object dbIdSetting = this.GetDatabaseSetting("DatabaseId");
                if (dbIdSetting != null)
                {
                    databaseId = new Guid(dbIdSetting.ToString());
                }

                return new LoginData(userId, sessionToken, role, databaseId, eulaSigned, hasUserAuthenticated, showCloudDialog, showWelcomeDialog, showRdcPatientsTaskbar);
            }
            catch (Exception)
            {
                return LoginData.FailedLogin;
            }
        }

        /// <summary>
        /// Sends the token to usp_Logout without checking it, so an empty or unknown token is left
        /// to the procedure. Unlike Login, exceptions from the helper propagate to the caller.
        /// </summary>
        public void Logout(Guid sessionToken)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug($"PB SqlPatientBaseDataProvider.Logout() - sessionToken = {sessionToken}", null);

            List<SqlParameter> parms = new List<SqlParameter>()
            { 
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_Logout", parms);
        }

        /// <summary>
        /// A non-null scalar must unbox as DateTime, or the cast throws InvalidCastException. The
        /// value is returned without the UTC-to-local shift that GetDateTimeFromColumn applies to
        /// other modified dates.
        /// </summary>
        public DateTime? GetLastModifiedDateForDatabase()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.GetLastModifiedDateForDatabase()", null);
            DateTime? lastModified = null;

            object result = this.ExecuteScalar("usp_GetLastModifiedDate");
            if (result != null)
            {
                lastModified = (DateTime)result;
            }

            return (result == null) ? null : lastModified;
        }

        /// <summary>
        /// Returns null unless the first result table has exactly one row. The table is indexed
        /// without a count check, so a procedure that returns no table makes Tables[0] throw
        /// instead of yielding null.
        /// </summary>
        public ISyncResult GetLastSyncResult()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.GetLastSyncResult()", null);
            ISyncResult syncResult = null;

            using (DataSet results = new DataSet())
            {
                // The procedure takes no parameters, so null is passed as the parameter list.
                this.ExecuteStoredProcedure("usp_GetLastSyncResult", null, results);

                if (results.Tables[0].Rows.Count == 1)
                {
                    syncResult = new SyncResult();
                    DataRow dataRow = results.Tables[0].Rows[0];

                    // Status arrives as a small integer and is cast straight to SyncStatus, so an
                    // undefined number becomes an unnamed enum value rather than an error. DBNull
                    // in any numeric or date column throws InvalidCastException through Convert,
                    // while a DBNull Message becomes an empty string.
                    syncResult.Status = (SyncStatus)Convert.ToInt16(dataRow["Status"], CultureInfo.InvariantCulture);
                    syncResult.StartTime = Convert.ToDateTime(dataRow["StartTime"], CultureInfo.InvariantCulture);
                    syncResult.EndTime = Convert.ToDateTime(dataRow["EndTime"], CultureInfo.InvariantCulture);
                    syncResult.DownloadChangesApplied = Convert.ToInt32(dataRow["DownloadChangesApplied"], CultureInfo.InvariantCulture);
                    syncResult.DownloadChangesFailed = Convert.ToInt32(dataRow["DownloadChangesFailed"], CultureInfo.InvariantCulture);
                    syncResult.UploadChangesApplied = Convert.ToInt32(dataRow["UploadChangesApplied"], CultureInfo.InvariantCulture);
                    syncResult.UploadChangesFailed = Convert.ToInt32(dataRow["UploadChangesFailed"], CultureInfo.InvariantCulture);
                    syncResult.Message = dataRow["Message"].ToString();
                }

                return syncResult;
            }
        }

        /// <summary>
        /// Chooses between two parameterless procedures instead of passing the flag, so each state
        /// has its own procedure on the database side.
        /// </summary>
        public void MarkDatabaseCloudEnabled(bool enabled)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug($"PB SqlPatientBaseDataProvider.MarkDatabaseCloudEnabled() - enabled = {enabled}", null);

            if (enabled)
            {
                this.ExecuteNonQuery("usp_MarkDatabaseCloudEnabled");
            }
            else
            {
                this.ExecuteNonQuery("usp_MarkDatabaseCloudDisabled");
            }
        }

        /// <summary>
        /// Writes two string settings through usp_UpdateDatabaseSettingString, target audience
        /// first and locale second, as two separate calls. Null and empty inputs are both stored as
        /// an empty string, never as NULL. The setting names and descriptions are fixed here, so
        /// other code that reads these settings must use the same names.
        /// </summary>
        public void UpdateTargetAudienceLocale(string targetAudience, string locale)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.UpdateTargetAudienceLocale() - TargetAudience = {0}, Locale = {1}", targetAudience, locale), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "settingName", SqlDbType = SqlDbType.NVarChar, Value = "TargetAudience_ProFit" },
                new SqlParameter() { ParameterName = "settingValue", SqlDbType = SqlDbType.NVarChar, Value = (string.IsNullOrEmpty(targetAudience) ? string.Empty : targetAudience) },
                new SqlParameter() { ParameterName = "settingDescription", SqlDbType = SqlDbType.NVarChar, Value = "The most recent Target Audience for the logged in user." }
            };
            this.ExecuteNonQuery("usp_UpdateDatabaseSettingString", parms);

            // A fresh list and fresh parameter objects are built for the second call. SqlClient
            // rejects a SqlParameter that is still attached to another command's parameter
            // collection.
            parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "settingName", SqlDbType = SqlDbType.NVarChar, Value = "Locale_ProFit" },
                new SqlParameter() { ParameterName = "settingValue", SqlDbType = SqlDbType.NVarChar, Value = (string.IsNullOrEmpty(locale) ? string.Empty : locale) },
                new SqlParameter() { ParameterName = "settingDescription", SqlDbType = SqlDbType.NVarChar, Value = "The most recent Locale for the logged in user." }
            };
            this.ExecuteNonQuery("usp_UpdateDatabaseSettingString", parms);
        }

        /// <summary>
        /// Convert.ToBoolean decides the result: a non-zero number or "True" text gives true, and a
        /// null scalar gives false. A DBNull scalar throws InvalidCastException instead of
        /// returning false.
        /// </summary>
        public bool IsMachineAuthorized()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.IsMachineAuthorized()", null);

            object result = this.ExecuteScalar("usp_IsMachineAuthorized");

            return (result != null) ? Convert.ToBoolean(result, CultureInfo.InvariantCulture) : false;
        }

        /// <summary>
        /// Pages through matches for free text, with paging that is effectively 1-based. Only 0 is
        /// remapped, so a negative start reaches the procedure unchanged. For example,
        /// startingRecord 0 with count 25 sends startingRecord 1 and maxRecordsToReturn 25. The
        /// result is null when no table comes back; otherwise Clients is null when the first table
        /// is empty.
        /// </summary>
        public ISearchResult SearchPatientList(Guid sessionToken, int startingRecord, int count, string searchValue)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.SearchPatientList() - sessionToken = {0}, startingRecord = {1}, count = {2}, searchValue = {3}", sessionToken, startingRecord, count, searchValue), null);

            // Record counting is inclusive.. so first record is 1...
            if (startingRecord == 0)
                startingRecord = 1;
            
            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "searchValue", SqlDbType = SqlDbType.NVarChar, Value = searchValue },
                new SqlParameter() { ParameterName = "startingRecord", SqlDbType = SqlDbType.Int, Value = startingRecord },
                new SqlParameter() { ParameterName = "maxRecordsToReturn", SqlDbType = SqlDbType.Int, Value = count },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet searchData = new DataSet())
            {
                // The procedure may return a second table with totals, which FillSearchResults
                // reads when it exists.
                this.ExecuteStoredProcedure("usp_SearchClientList", parms, searchData);

                ISearchResult results = null;

                if (searchData.Tables.Count > 0)
                {
                    results = this.FillSearchResults(searchData);
                }

                return results;
            }
        }

        /// <summary>
        /// Calls the same procedure as the text overload, with an encrypted birthdate parameter in
        /// place of searchValue, and applies the same paging and null rules.
        /// </summary>
        public ISearchResult SearchPatientList(Guid sessionToken, int startingRecord, int count, DateTime birthdate)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.SearchPatientList() - sessionToken = {0}, startingRecord = {1}, count = {2}, Birthdate = {3}", sessionToken, startingRecord, count, birthdate), null);

            // Record counting is inclusive.. so first record is 1...
            if (startingRecord == 0)
                startingRecord = 1;

            // The birthdate is sent as the encrypted invariant-culture text of the full DateTime,
            // in "MM/dd/yyyy HH:mm:ss" form. AddPatient and UpdatePatient store that same form, so
            // changing the formatting in one place but not the other would make stored and
            // searched values differ. A time-of-day component is part of the text, so a value
            // carrying a time differs from a midnight one.
            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "birthdate", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(birthdate.ToString(CultureInfo.InvariantCulture)) },
                new SqlParameter() { ParameterName = "startingRecord", SqlDbType = SqlDbType.Int, Value = startingRecord },
                new SqlParameter() { ParameterName = "maxRecordsToReturn", SqlDbType = SqlDbType.Int, Value = count },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet searchData = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_SearchClientList", parms, searchData);

                ISearchResult results = null;

                if (searchData.Tables.Count > 0)
                {
                    results = this.FillSearchResults(searchData);
                }

                return results;
            }
        }

        /// <summary>
        /// Uses the same paging rule as SearchPatientList but calls usp_PerformClientListSearch and
        /// sends no session token. FillSearchResults still decrypts BirthDate, so any non-null
        /// birth date in the result triggers Initialize on first use.
        /// </summary>
        public ISearchResult PerformPatientSearch(int startingRecord, int count, string searchValue)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.PerformPatientSearch() - startingRecord = {0}, count = {1}, searchValue = {2}", startingRecord, count, searchValue), null);

            // Record counting is inclusive.. so first record is 1...
            if (startingRecord == 0)
                startingRecord = 1;

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "searchValue", SqlDbType = SqlDbType.NVarChar, Value = searchValue },
                new SqlParameter() { ParameterName = "startingRecord", SqlDbType = SqlDbType.Int, Value = startingRecord },
                new SqlParameter() { ParameterName = "maxRecordsToReturn", SqlDbType = SqlDbType.Int, Value = count },
            };

            using (DataSet searchData = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_PerformClientListSearch", parms, searchData);

                ISearchResult results = null;

                if (searchData.Tables.Count > 0)
                {
                    results = this.FillSearchResults(searchData);
                }

                return results;
            }

        }

        /// <summary>
        /// Lists recent patients for the session, with the same paging rule as the search methods.
        /// </summary>
        public ISearchResult GetRecentPatients(Guid sessionToken, int startingRecord, int count)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetRecentPatients() - sessionToken = {0}, startingRecord = {1}, count = {2}", sessionToken, startingRecord, count), null);

            // Record counting is inclusive.. so first record is 1...
            if (startingRecord == 0)
                startingRecord = 1;

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "startingRecord", SqlDbType = SqlDbType.Int, Value = startingRecord },
                new SqlParameter() { ParameterName = "maxRecordsToReturn", SqlDbType = SqlDbType.Int, Value = count },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet searchData = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetRecentClients", parms, searchData);
                // Unlike the search methods, the DataSet goes to FillSearchResults without a
                // table-count check. An empty result set therefore throws at Tables[0] inside
                // FillSearchResults instead of returning null.
                return this.FillSearchResults(searchData);
            }
        }

        /// <summary>
        /// Widens the requested window before querying, then clamps it to the SQL datetime range.
        /// Null bounds mean open-ended and become SqlDateTime.MinValue and SqlDateTime.MaxValue.
        /// </summary>
        public List<IActionData> GetActionListByActionGroup(Guid sessionToken, Guid clientId, DateTime? startDate = null, DateTime? endDate = null, bool includeDataBlobs = false)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetActionListByActionGroup() - sessionToken = {0}, clientId = {1}, startDate = {2:O}, endDate = {3:O}, includeDataBlobs = {4}", sessionToken, clientId, startDate, endDate, includeDataBlobs), null);

            // Backup the initial values by one millisecond or one second and then make sure they don't go below the DateTime minimum
            // If the Start and End are the same, we do not know if the value that is passed in has a known time value,
            // So, we have to backup the value by one second because the milliseconds are dropped in the transmission.
            DateTime startDateValue = startDate.HasValue ? startDate.Value.ToUniversalTime() : SqlDateTime.MinValue.Value;
            // Caller values go through ToUniversalTime, which treats an Unspecified kind as local
            // time. The null defaults are used as they are, with no conversion.
            DateTime endDateValue = endDate.HasValue ? endDate.Value.ToUniversalTime() : SqlDateTime.MaxValue.Value;
            // With unequal bounds, a start of 08:00:00.000 UTC and an end of 17:00:00.000 UTC
            // become 07:59:59.999 and 17:00:00.001. With equal bounds of 10:15:30, the query
            // covers 10:15:29 to 10:15:31, a two-second window. The SQL datetime type stores only
            // in steps of about 3 ms, so the millisecond offsets are rounded when sent.
            if (startDateValue != endDateValue)
            {
                if (startDateValue > DateTime.MinValue)
                    startDateValue = startDateValue.AddMilliseconds(-1.0);

                if (endDateValue < DateTime.MaxValue)
                    endDateValue = endDateValue.AddMilliseconds(1.0);
            }
            else
            {
                if (startDateValue > DateTime.MinValue)
                    startDateValue = startDateValue.AddSeconds(-1.0);

                if (endDateValue < DateTime.MaxValue)
                    endDateValue = endDateValue.AddSeconds(1.0);
            }
            // This clamp matters for open-ended windows. A null start is SqlDateTime.MinValue,
            // which the millisecond backup pushes just below the SQL datetime minimum, so it is
            // reset here. A null end moves 1 ms past SqlDateTime.MaxValue and is clamped back the
            // same way. Without these checks the DateTime parameter would be out of range for SQL
            // Server.
            if (startDateValue < SqlDateTime.MinValue.Value)
            {
                startDateValue = SqlDateTime.MinValue.Value;
            }

            if (endDateValue > SqlDateTime.MaxValue.Value)
            {
                endDateValue = SqlDateTime.MaxValue.Value;
            }

            var parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "clientId", SqlDbType = SqlDbType.UniqueIdentifier, Value = clientId },
                new SqlParameter() { ParameterName = "startDate", SqlDbType = SqlDbType.DateTime, Value = startDateValue },
                new SqlParameter() { ParameterName = "endDate", SqlDbType = SqlDbType.DateTime, Value = endDateValue },
                new SqlParameter() { ParameterName = "includePublicPrivateBlobs", SqlDbType = SqlDbType.Bit, Value = includeDataBlobs },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            // FillActionList drops obsolete audiograms, inflates each blob, converts dates to
            // local time, and returns null when the first table has no rows.
            using (DataSet actionData = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetActionListByActionGroup", parms, actionData);
                return this.FillActionList(actionData);
            }
        }

        /// <summary>
        /// Returns null unless exactly one table with exactly one row comes back. Phones, social
        /// security number, address lines, city, postal code, email and birth date are decrypted;
        /// the other text columns are read as plain text. A DBNull encrypted column becomes an
        /// empty string, and a DBNull or unparseable birth date becomes DateTime.MinValue.
        /// </summary>
        public IClient GetPatientDetails(Guid sessionToken, Guid patientId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetPatientDetails() - sessionToken = {0}, patientId = {1}", sessionToken, patientId), null);

            IClient patientData = null;

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = patientId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                // Returning the patient does not depend on Login having loaded anything, but every
                // decrypt below goes through the lazily initialized encryption service.
                this.ExecuteStoredProcedure("usp_GetClientDetails", parms, results);

                if (results.Tables.Count == 1 && results.Tables[0].Rows.Count == 1)
                {
                    DataRow row = results.Tables[0].Rows[0];

                    // Create a new patient data container to hold patient information
                    patientData = new Client();
                    patientData.Id = new Guid(row["ID"].ToString());
                    // ParentID is optional, and DBNull maps to Guid.Empty. ID and CompanyId must
                    // always hold GUID text, or new Guid throws.
                    patientData.ParentId = row["ParentID"] == DBNull.Value ? Guid.Empty : new Guid(row["ParentID"].ToString());
                    patientData.CompanyId = new Guid(row["CompanyId"].ToString());
                    patientData.FirstName = row["FirstName"].ToString();
                    patientData.LastName = row["LastName"].ToString();
                    patientData.BirthDate = this.GetDateTimeFromColumn(row, "BirthDate", true, false);
                    patientData.HomePhone = row["HomePhone"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["HomePhone"]);
                    patientData.MobilePhone = row["MobilePhone"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["MobilePhone"]);
                    patientData.WorkPhone = row["WorkPhone"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["WorkPhone"]);
                    patientData.MiddleName = row["MiddleName"].ToString();
                    patientData.Gender = this.GetGender(row["Gender"]);
                    patientData.SocialSecurityNumber = row["SocialSecurityNumber"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["SocialSecurityNumber"]);
                    patientData.Occupation = row["Occupation"].ToString();
                    patientData.AddressLine1 = row["AddressLine1"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["AddressLine1"]);
                    patientData.AddressLine2 = row["AddressLine2"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["AddressLine2"]);
                    patientData.City = row["City"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["City"]);
                    patientData.State = row["State"].ToString();
                    patientData.PostalCode = row["PostalCode"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["PostalCode"]);
                    patientData.Country = row["Country"].ToString();
                    patientData.EmailAddress = row["EmailAddress"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["EmailAddress"]);
                    patientData.Comments = row["Comments"].ToString();
                    // Active is parsed from its string form, so DBNull prints as an empty string
                    // and throws FormatException. HasChildren converts the raw value, where DBNull
                    // throws InvalidCastException. Only Unlinked tolerates DBNull, which it reads
                    // as false.
                    patientData.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);
                    patientData.HasChildren = Convert.ToBoolean(row["HasChildren"], CultureInfo.InvariantCulture);
                    patientData.Unlinked = row["Unlinked"] != DBNull.Value && Convert.ToBoolean(row["Unlinked"].ToString(), CultureInfo.InvariantCulture);
                    // LastModifiedDate is treated as UTC and shifted to local time. BirthDate
                    // above is decrypted without any time-zone shift.
                    patientData.LastModifiedDate = this.GetDateTimeFromColumn(row, "LastModifiedDate", false, true);
                    patientData.LastModifiedBy = new LastModifiedBy()
                    {
                        Id = new Guid(row["LastModifiedBy"].ToString()),
                        FirstName = row["LastModifiedByFirstName"].ToString(),
                        LastName = row["LastModifiedByLastName"].ToString()
                    };
                }

                return patientData;
            }
        }

        /// <summary>
        /// Sends the patient as usp_AddClient parameters and returns the new id from the scalar
        /// result, which must be GUID text; a null scalar makes ToString throw. Plain-text fields
        /// are trimmed and null becomes an empty string, except LastName, which is trimmed without
        /// a null check and so must be non-null. Encrypted fields are passed to EncryptForStorage
        /// untrimmed and without a null check here.
        /// </summary>
        public Guid AddPatient(Guid sessionToken, IPatientBasePatientDataContainer patientData)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.AddPatient() - sessionToken = {0}", sessionToken), null);

            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter() { ParameterName = "firstName", SqlDbType = SqlDbType.NVarChar, Value = patientData.FirstName == null ? String.Empty : patientData.FirstName.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = patientData.LastName.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "middleName", SqlDbType = SqlDbType.NVarChar, Value = patientData.MiddleName == null ? String.Empty : patientData.MiddleName.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "gender", SqlDbType = SqlDbType.SmallInt, Value = patientData.Gender });
            parms.Add(new SqlParameter() { ParameterName = "socialSecurityNumber", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.SocialSecurityNumber) });
            parms.Add(new SqlParameter() { ParameterName = "occupation", SqlDbType = SqlDbType.NVarChar, Value = patientData.Occupation == null ? String.Empty : patientData.Occupation.Trim() });

            // Pass DBNull if the date is default
            if (patientData.BirthDate == DateTime.MinValue)
            {
                parms.Add(new SqlParameter() { ParameterName = "birthdate", SqlDbType = SqlDbType.VarBinary, Value = DBNull.Value });
            }
            else
            {
                // A null BirthDate also reaches this branch, because null does not equal
                // DateTime.MinValue. That case encrypts the invariant text of DateTime.MinValue,
                // "01/01/0001 00:00:00". Real dates are stored as encrypted "MM/dd/yyyy HH:mm:ss"
                // text, which GetDateTimeFromColumn parses back with the invariant culture.
                parms.Add(new SqlParameter() { ParameterName = "birthdate", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(((patientData.BirthDate != null) ? patientData.BirthDate.Value : DateTime.MinValue).ToString(CultureInfo.InvariantCulture)) });
            }

            parms.Add(new SqlParameter() { ParameterName = "homePhone", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.HomePhone) });
            parms.Add(new SqlParameter() { ParameterName = "mobilePhone", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.MobilePhone) });
            parms.Add(new SqlParameter() { ParameterName = "workPhone", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.WorkPhone) });
            parms.Add(new SqlParameter() { ParameterName = "addressLine1", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.AddressLine1) });
            parms.Add(new SqlParameter() { ParameterName = "addressLine2", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.AddressLine2) });
            parms.Add(new SqlParameter() { ParameterName = "city", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.City) });
            parms.Add(new SqlParameter() { ParameterName = "state", SqlDbType = SqlDbType.NVarChar, Value = patientData.State == null ? String.Empty : patientData.State.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "postalCode", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.PostalCode) });
            parms.Add(new SqlParameter() { ParameterName = "country", SqlDbType = SqlDbType.NVarChar, Value = patientData.Country == null ? String.Empty : patientData.Country.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "emailAddress", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.EmailAddress) });
            parms.Add(new SqlParameter() { ParameterName = "comments", SqlDbType = SqlDbType.NVarChar, Value = patientData.Comments == null ? String.Empty : patientData.Comments.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken });

            // ExecuteScalar's result is turned into text and parsed, so both a uniqueidentifier
            // value and GUID text work as the procedure's return.
            return new Guid(this.ExecuteScalar("usp_AddClient", parms).ToString());
        }

        /// <summary>
        /// Sends the same fields with the same trimming, null and encryption rules as AddPatient,
        /// plus the patient id, so the two parameter lists must stay in step. Null text fields are
        /// sent as empty strings, not omitted. LastName again must be non-null.
        /// </summary>
        public void UpdatePatient(Guid sessionToken, Guid patientId, IPatientBasePatientDataContainer patientData)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.UpdatePatient() - sessionToken = {0}, patientId = {1}", sessionToken, patientId), null);

            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = patientId });
            parms.Add(new SqlParameter() { ParameterName = "firstName", SqlDbType = SqlDbType.NVarChar, Value = patientData.FirstName == null ? String.Empty : patientData.FirstName.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = patientData.LastName.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "middleName", SqlDbType = SqlDbType.NVarChar, Value = patientData.MiddleName == null ? String.Empty : patientData.MiddleName.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "gender", SqlDbType = SqlDbType.SmallInt, Value = patientData.Gender });
            parms.Add(new SqlParameter() { ParameterName = "socialSecurityNumber", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.SocialSecurityNumber) });
            parms.Add(new SqlParameter() { ParameterName = "occupation", SqlDbType = SqlDbType.NVarChar, Value = patientData.Occupation == null ? String.Empty : patientData.Occupation.Trim() });

            // Pass DBNull if the date is default
            if (patientData.BirthDate == DateTime.MinValue)
            {
                parms.Add(new SqlParameter() { ParameterName = "birthdate", SqlDbType = SqlDbType.VarBinary, Value = DBNull.Value });
            }
            else
            {
                // Same birthdate handling as AddPatient: DateTime.MinValue is sent as NULL, while
                // a null BirthDate is stored as the encrypted text of DateTime.MinValue.
                parms.Add(new SqlParameter() { ParameterName = "birthdate", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(((patientData.BirthDate != null) ? patientData.BirthDate.Value : DateTime.MinValue).ToString(CultureInfo.InvariantCulture)) });
            }

            parms.Add(new SqlParameter() { ParameterName = "homePhone", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.HomePhone) });
            parms.Add(new SqlParameter() { ParameterName = "mobilePhone", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.MobilePhone) });
            parms.Add(new SqlParameter() { ParameterName = "workPhone", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.WorkPhone) });
            parms.Add(new SqlParameter() { ParameterName = "addressLine1", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.AddressLine1) });
            parms.Add(new SqlParameter() { ParameterName = "addressLine2", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.AddressLine2) });
            parms.Add(new SqlParameter() { ParameterName = "city", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.City) });
            parms.Add(new SqlParameter() { ParameterName = "state", SqlDbType = SqlDbType.NVarChar, Value = patientData.State == null ? String.Empty : patientData.State.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "postalCode", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.PostalCode) });
            parms.Add(new SqlParameter() { ParameterName = "country", SqlDbType = SqlDbType.NVarChar, Value = patientData.Country == null ? String.Empty : patientData.Country.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "emailAddress", SqlDbType = SqlDbType.VarBinary, Value = this.DataEncryptionService.EncryptForStorage(patientData.EmailAddress) });
            parms.Add(new SqlParameter() { ParameterName = "comments", SqlDbType = SqlDbType.NVarChar, Value = patientData.Comments == null ? String.Empty : patientData.Comments.Trim() });
            parms.Add(new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken });

            this.ExecuteNonQuery("usp_UpdateClient", parms);
        }

        /// <summary>
        /// Sends only the id and token; the procedure decides what activation changes. Exceptions
        /// from the helper propagate.
        /// </summary>
        public void ActivatePatient(Guid sessionToken, Guid patientId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.ActivatePatient() - sessionToken = {0}, patientId = {1}", sessionToken, patientId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = patientId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            // Execute the activate client stored procedure
            this.ExecuteNonQuery("usp_ActivateClient", parms);
        }

        /// <summary>
        /// Mirror of ActivatePatient using usp_DeactivateClient.
        /// </summary>
        public void DeactivatePatient(Guid sessionToken, Guid patientId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.DeactivatePatient() - sessionToken = {0}, patientId = {1}", sessionToken, patientId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = patientId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            // Execute the deactivate client stored procedure
            this.ExecuteNonQuery("usp_DeactivateClient", parms);
        }

        /// <summary>
        /// Sends the id and token to usp_SelectClient. Nothing is returned or cached on this
        /// object.
        /// </summary>
        public void SelectPatient(Guid sessionToken, Guid patientId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.SelectPatient() - sessionToken = {0}, patientId = {1}", sessionToken, patientId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = patientId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            // Execute the select client stored procedure
            this.ExecuteNonQuery("usp_SelectClient", parms);
        }

        /// <summary>
        /// Compresses PublicData and PrivateData by writing the compressed strings back onto the
        /// caller's action object, so after the call that object holds compressed blobs, not the
        /// originals. If compression throws, the error is logged and whatever the object then holds
        /// is written. That can leave PublicData compressed and PrivateData not. FillActionList
        /// passes both blobs through InflateData on reading. The returned id comes from the scalar
        /// result, which must be GUID text.
        /// </summary>
        public Guid WriteAction(Guid sessionToken, IActionData action)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.WriteAction() - sessionToken = {0}, action = {1}", sessionToken, action), null);

            // Compress the Public/Private blobs before adding them to the database.
            // Without this, they will be encrypted and we wouldn't gain any compression when using compressed blobs.
            try
            {
                action.PublicData = DataUtilities.CompressData(action.PublicData);
                action.PrivateData = DataUtilities.CompressData(action.PrivateData);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.WriteAction(). Could not compress action data: {0}", ex.Message), ex);
            }

            // An OriginalId of Guid.Empty is sent as NULL, as are a null Description, SerialNumber
            // or blob. ActionGroup is converted to UTC, with an Unspecified kind treated as local,
            // and FillActionList converts it back to local time on reading. DataTypeCode is sent
            // as its integer value, matching the integer-to-enum cast on reading.
            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "clientId", SqlDbType = SqlDbType.UniqueIdentifier, Value = action.ClientId },
                new SqlParameter() { ParameterName = "originalId", SqlDbType = SqlDbType.UniqueIdentifier, Value = action.OriginalId == Guid.Empty ? (object)DBNull.Value : action.OriginalId },
                new SqlParameter() { ParameterName = "description", SqlDbType = SqlDbType.NVarChar, Value = action.Description != null ? action.Description : (object)DBNull.Value },
                new SqlParameter() { ParameterName = "actionGroup", SqlDbType = SqlDbType.DateTime, Value = action.ActionGroup.ToUniversalTime() },
                new SqlParameter() { ParameterName = "moduleId", SqlDbType = SqlDbType.Int, Value = action.ModuleId },
                new SqlParameter() { ParameterName = "serialNumber", SqlDbType = SqlDbType.NVarChar, Value = action.SerialNumber != null ? action.SerialNumber : (object)DBNull.Value },
                new SqlParameter() { ParameterName = "dataTypeCode", SqlDbType = SqlDbType.Int, Value = (int)action.DataTypeCode },
                new SqlParameter() { ParameterName = "dataTypeFormat", SqlDbType = SqlDbType.Int, Value = action.DataTypeFormat },
                new SqlParameter() { ParameterName = "dataTypeFormatExt", SqlDbType = SqlDbType.Int, Value = action.DataTypeFormatExt },
                new SqlParameter() { ParameterName = "publicData", SqlDbType = SqlDbType.NVarChar, Value = action.PublicData != null ? action.PublicData : (object)DBNull.Value },
                new SqlParameter() { ParameterName = "privateData", SqlDbType = SqlDbType.NVarChar, Value = action.PrivateData != null ? action.PrivateData : (object)DBNull.Value },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken },
            };

            return new Guid(this.ExecuteScalar("usp_WriteAction", parms).ToString());
        }

        /// <summary>
        /// Sends both ids and the token to usp_MergeChildWithParent. What a merge does to the
        /// child's records is decided by the procedure.
        /// </summary>
        public void MergeChildWithParent(Guid sessionToken, Guid parentId, Guid childId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.MergeChildWithParent() - sessionToken = {0}, parentId = {1}, childId = {2}", sessionToken, parentId, childId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            {
                new SqlParameter() { ParameterName = "parentId", SqlDbType = SqlDbType.UniqueIdentifier, Value = parentId },
                new SqlParameter() { ParameterName = "childId", SqlDbType = SqlDbType.UniqueIdentifier, Value = childId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_MergeChildWithParent", parms);
        }

        /// <summary>
        /// Only the child id is needed; the procedure finds the parent link itself.
        /// </summary>
        public void UnlinkChildFromParent(Guid sessionToken, Guid childId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.UnlinkChildFromParent() - sessionToken = {0}, childId = {1}", sessionToken, childId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            {
                new SqlParameter() { ParameterName = "childId", SqlDbType = SqlDbType.UniqueIdentifier, Value = childId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_UnlinkChildFromParent", parms);
        }

        /// <summary>
        /// Takes the same parameters as MergeChildWithParent but runs usp_LinkClients.
        /// </summary>
        public void LinkClients(Guid sessionToken, Guid parentId, Guid childId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.LinkClients() - sessionToken = {0}, parentId = {1}, childId = {2}", sessionToken, parentId, childId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            {
                new SqlParameter() { ParameterName = "parentId", SqlDbType = SqlDbType.UniqueIdentifier, Value = parentId },
                new SqlParameter() { ParameterName = "childId", SqlDbType = SqlDbType.UniqueIdentifier, Value = childId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_LinkClients", parms);
        }

        /// <summary>
        /// An empty session token switches to the private preview overload, which runs a different
        /// procedure without a token and also fills IsLocal and ImportedFromPh. This method returns
        /// null, not an empty list, when there are no rows or not exactly one table. ParentId is
        /// read without a DBNull check, so every returned row must carry a parent id.
        /// </summary>
        public List<IClient> GetChildrenOfClient(Guid sessionToken, Guid parentId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetChildrenOfClient() - sessionToken = {0}, parentId = {1}", sessionToken, parentId), null);

            if (sessionToken == Guid.Empty)
            {
                return this.GetChildrenOfClient(parentId);
            }

            List<IClient> children = null;

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "parentId", SqlDbType = SqlDbType.UniqueIdentifier, Value = parentId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetChildrenOfClient", parms, results);

                if (results.Tables.Count == 1)
                {
                    // The list is created on the first row only, which is why zero rows leave
                    // children null.
                    foreach (DataRow row in results.Tables[0].Rows)
                    {
                        if (children == null)
                        {
                            children = new List<IClient>();
                        }

                        // Create a new patient data container to hold patient information
                        Client patientData = new Client();
                        patientData.Id = new Guid(row["Id"].ToString());
                        patientData.ParentId = new Guid(row["ParentId"].ToString());
                        patientData.CompanyId = new Guid(row["CompanyId"].ToString());
                        patientData.FirstName = row["FirstName"].ToString();
                        patientData.LastName = row["LastName"].ToString();
                        patientData.BirthDate = this.GetDateTimeFromColumn(row, "BirthDate", true, false);
                        patientData.Gender = this.GetGender(row["Gender"]);
                        patientData.Active = Convert.ToBoolean(row["Active"], CultureInfo.InvariantCulture);

                        children.Add(patientData);
                    }
                }

                return children;
            }
        }

        /// <summary>
        /// Returns null unless exactly one table comes back. That table must then hold a row, since
        /// Rows[0] is read without a check, and a DBNull count throws InvalidCastException.
        /// </summary>
        public IClientStatistics GetClientStatistics()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.GetClientStatistics()", null);

            IClientStatistics results = null;
            using (DataSet cstats = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetClientListStatistics", null, cstats);

                if (cstats.Tables.Count == 1)
                {
                    results = new ClientStatistics();
                    results.TotalClientsCount = Convert.ToInt32(cstats.Tables[0].Rows[0]["TotalClientsCount"], CultureInfo.InvariantCulture);
                    results.TotalActiveClientsCount = Convert.ToInt32(cstats.Tables[0].Rows[0]["TotalActiveClientsCount"], CultureInfo.InvariantCulture);
                    results.ActiveClientsImportedFromPh = Convert.ToInt32(cstats.Tables[0].Rows[0]["ActiveClientsImportedFromPH"], CultureInfo.InvariantCulture);
                }

                return results;
            }
        }

        // Overload for Preview - can't provide session token since user isn't logged in, so get children given parent ID
        private List<IClient> GetChildrenOfClient(Guid parentId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetChildrenOfClient() - parentId = {0}", parentId), null);

            List<IClient> children = null;

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "parentId", SqlDbType = SqlDbType.UniqueIdentifier, Value = parentId }
            };

            using (DataSet results = new DataSet())
            {
                // Maps rows like the public overload and adds two more flag columns, IsLocal and
                // ImportedFromPH, which must be non-null.
                this.ExecuteStoredProcedure("usp_GetChildrenOfClientForPreview", parms, results);

                if (results.Tables.Count == 1)
                {
                    foreach (DataRow row in results.Tables[0].Rows)
                    {
                        if (children == null)
                        {
                            children = new List<IClient>();
                        }

                        // Create a new patient data container to hold patient information
                        Client patientData = new Client();
                        patientData.Id = new Guid(row["Id"].ToString());
                        patientData.ParentId = new Guid(row["ParentId"].ToString());
                        patientData.CompanyId = new Guid(row["CompanyId"].ToString());
                        patientData.FirstName = row["FirstName"].ToString();
                        patientData.LastName = row["LastName"].ToString();
                        patientData.BirthDate = this.GetDateTimeFromColumn(row, "BirthDate", true, false);
                        patientData.Gender = this.GetGender(row["Gender"]);
                        patientData.Active = Convert.ToBoolean(row["Active"], CultureInfo.InvariantCulture);
                        patientData.IsLocal = Convert.ToBoolean(row["IsLocal"], CultureInfo.InvariantCulture);
                        patientData.ImportedFromPh = Convert.ToBoolean(row["ImportedFromPH"], CultureInfo.InvariantCulture);

                        children.Add(patientData);
                    }
                }

                return children;
            }
        }

        /// <summary>
        /// The password is sent exactly as passed in; unlike Login, this method does not call
        /// HashPassword. New users always start with eulaSigned false. The stored user is returned
        /// only when exactly one row comes back, otherwise null.
        /// </summary>
        public IPatientBaseUser AddUser(Guid sessionToken, string username, string password, string firstName, string lastName, int role)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug($"PB SqlPatientBaseDataProvider.AddUser() - sessionToken = {sessionToken}, username = {username}, firstName = {firstName}, lastName = {lastName}, role = {role}", null);
            IPatientBaseUser newUser = null;

            List<SqlParameter> parms = new List<SqlParameter>() 
            {
                new SqlParameter() { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = username },
                new SqlParameter() { ParameterName = "password", SqlDbType = SqlDbType.NVarChar, Value = password },
                new SqlParameter() { ParameterName = "firstName", SqlDbType = SqlDbType.NVarChar, Value = firstName },
                new SqlParameter() { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = lastName },
                new SqlParameter() { ParameterName = "role", SqlDbType = SqlDbType.SmallInt, Value = role },
                new SqlParameter() { ParameterName = "eulaSigned", SqlDbType = SqlDbType.Bit, Value = false },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_AddUser", parms, results);

                if (results.Tables.Count == 1 && results.Tables[0].Rows.Count == 1)
                {
                    var row = results.Tables[0].Rows[0];

                    newUser = new UserData();
                    newUser.Id = new Guid(row["ID"].ToString());
                    newUser.Username = row["Username"].ToString();
                    newUser.FirstName = row["FirstName"].ToString();
                    newUser.LastName = row["LastName"].ToString();
                    // Role is parsed by name or numeric text with case ignored, and an unknown
                    // name throws ArgumentException. EULASigned and Active are parsed from their
                    // string form, so DBNull, which prints as empty text, throws FormatException.
                    // The same mapping is repeated in UpdateUser, GetUserList,
                    // TechSupportGetUserList and GetUserData.
                    newUser.Role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString(), true);
                    newUser.EulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture);
                    newUser.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);
                }

                return newUser;
            }
        }

        // For now, we aren't supporting updating the password here as we don't see the need and it will make the ui more complex.
        public IPatientBaseUser UpdateUser(Guid sessionToken, Guid userId, string username, string firstName, string lastName, int role, bool active)
        {
            // Uses the same row mapping as AddUser and returns null unless exactly one table with
            // one row comes back. The password is not touched here.
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.UpdateUser() - sessionToken = {0}, userId = {1}, username = {2}, firstName = {3}, lastName = {4}, role = {5}, active = {6}", sessionToken, userId, username, firstName, lastName, role, active), null);
            IPatientBaseUser newUser = null;

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = username },
                new SqlParameter() { ParameterName = "firstName", SqlDbType = SqlDbType.NVarChar, Value = firstName },
                new SqlParameter() { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = lastName },
                new SqlParameter() { ParameterName = "role", SqlDbType = SqlDbType.SmallInt, Value = role },
                new SqlParameter() { ParameterName = "active", SqlDbType = SqlDbType.Bit, Value = active },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_UpdateUser", parms, results);

                if (results.Tables.Count == 1 && results.Tables[0].Rows.Count == 1)
                {
                    var row = results.Tables[0].Rows[0];

                    newUser = new UserData();
                    newUser.Id = new Guid(row["ID"].ToString());
                    newUser.Username = row["Username"].ToString();
                    newUser.FirstName = row["FirstName"].ToString();
                    newUser.LastName = row["LastName"].ToString();
                    newUser.Role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString(), true);
                    newUser.EulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture);
                    newUser.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);
                }

                return newUser;
            }
        }

        public bool IsUsernameAvailable(Guid sessionToken, string username)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug($"PB SqlPatientBaseDataProvider.IsUsernameAvailable() - sessionToken = {sessionToken}, username = {username}", null);

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = username },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            int returnValue = 0;
            // A null scalar makes ToString throw. Otherwise the text is parsed with
            // NumberStyles.Any, so "1", " 1 " and "1.0" all mean available. "0", negative numbers
            // and non-numeric text all return false.
            if (int.TryParse(this.ExecuteScalar("usp_IsUsernameAvailable", parms).ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out returnValue) && returnValue > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list when no rows or no single table come back, unlike
        /// TechSupportGetUserList.
        /// </summary>
        public List<IPatientBaseUser> GetUserList(Guid sessionToken)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetUserList() - sessionToken = {0}", sessionToken), null);
            List<IPatientBaseUser> users = null;

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetUserList", parms, results);

                if (results.Tables.Count == 1)
                {
                    foreach (DataRow row in results.Tables[0].Rows)
                    {
                        if (users == null)
                        {
                            users = new List<IPatientBaseUser>();
                        }

                        IPatientBaseUser patientBaseUser = new UserData();
                        patientBaseUser.Id = new Guid(row["ID"].ToString());
                        patientBaseUser.Username = row["Username"].ToString();
                        patientBaseUser.FirstName = row["FirstName"].ToString();
                        patientBaseUser.LastName = row["LastName"].ToString();
                        patientBaseUser.Role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString(), true);
                        patientBaseUser.EulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture);
                        patientBaseUser.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);

                        users.Add(patientBaseUser);
                    }
                }

                return users;
            }
        }

        /// <summary>
        /// Needs no session token and returns a list that is never null, empty when the procedure
        /// yields no single table or no rows. Unlike the other members, this method writes no debug
        /// log entry.
        /// </summary>
        public List<IPatientBaseUser> TechSupportGetUserList()
        {
            List<IPatientBaseUser> users = new List<IPatientBaseUser>();

            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_TechSupportGetUserList", null, results);

                if (results.Tables.Count == 1)
                {
                    foreach (DataRow row in results.Tables[0].Rows)
                    {
                        IPatientBaseUser patientBaseUser = new UserData();
                        patientBaseUser.Id = new Guid(row["ID"].ToString());
                        patientBaseUser.Username = row["Username"].ToString();
                        patientBaseUser.FirstName = row["FirstName"].ToString();
                        patientBaseUser.LastName = row["LastName"].ToString();
                        patientBaseUser.Role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString(), true);
                        patientBaseUser.EulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture);
                        patientBaseUser.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);

                        users.Add(patientBaseUser);
                    }
                }

                return users;
            }
        }

        public IPatientBaseUser GetUserData(Guid sessionToken, Guid userId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetUserData() - sessionToken = {0}, userId = {1}", sessionToken, userId), null);

            IPatientBaseUser user = null;

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetUserData", parms, results);

                // A row count other than one, including two or more, gives null rather than the
                // first row.
                if (results.Tables.Count == 1 && results.Tables[0].Rows.Count == 1)
                {
                    var row = results.Tables[0].Rows[0];

                    user = new UserData();
                    user.Id = new Guid(row["ID"].ToString());
                    user.Username = row["Username"].ToString();
                    user.FirstName = row["FirstName"].ToString();
                    user.LastName = row["LastName"].ToString();
                    user.Role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString(), true);
                    user.EulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture);
                    user.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);
                }

                return user;
            }
        }

        /// <summary>
        /// Identifies the user by id and requires a session token. The ByUsername variant below
        /// identifies the user by name and sends no token.
        /// </summary>
        public void UpdateUserPassword(Guid sessionToken, Guid userId, string oldPassword, string newPassword)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.UpdateUserPassword() - sessionToken = {0}, userId = {1}", sessionToken, userId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "existingPassword", SqlDbType = SqlDbType.NVarChar, Value = oldPassword }, // hashed outside of here
                new SqlParameter() { ParameterName = "newPassword", SqlDbType = SqlDbType.NVarChar, Value = newPassword }, // hashed outside of here
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_UpdateUserPassword", parms);
        }

        /// <summary>
        /// Needs no session token, so it works before a login. The procedure matches the user by
        /// name and existing password.
        /// </summary>
        public void UpdateUserPasswordByUsername(string username, string oldPassword, string newPassword)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.UpdateUserPasswordByUsername() - username = {0}", username), null);

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = username },
                new SqlParameter() { ParameterName = "existingPassword", SqlDbType = SqlDbType.NVarChar, Value = oldPassword }, // hashed outside of here
                new SqlParameter() { ParameterName = "newPassword", SqlDbType = SqlDbType.NVarChar, Value = newPassword } // hashed outside of here
            };

            this.ExecuteNonQuery("usp_UpdateUserPasswordByUsername", parms);
        }

        /// <summary>
        /// Sends neither a session token nor the existing password, only the user's id and name
        /// plus the new password.
        /// </summary>
        public void TechSupportUpdateUserPassword(Guid userId, string username, string newPassword)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.TechSupportUpdateUserPassword() - userId = {0}, username = {1}", userId, username), null);

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "userId", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "username", SqlDbType = SqlDbType.NVarChar, Value = username },
                new SqlParameter() { ParameterName = "newPassword", SqlDbType = SqlDbType.NVarChar, Value = newPassword } // hashed outside of here
            };

            this.ExecuteNonQuery("usp_TechSupportUpdateUserPassword", parms);
        }

        /// <summary>
        /// Unlike UpdateUserPassword, no existing password is sent; the session token is the only
        /// credential passed along.
        /// </summary>
        public void ResetUserPassword(Guid sessionToken, Guid userId, string newPassword)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.ResetUserPassword() - sessionToken = {0}, userId = {1}", sessionToken, userId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "newPassword", SqlDbType = SqlDbType.NVarChar, Value = newPassword }, // hashed outside of here
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_ResetUserPassword", parms);
        }

        /// <summary>
        /// Follows the same parse rule as IsUsernameAvailable: a positive integer scalar means the
        /// password matches, and a null scalar throws. The password is sent as given, with no
        /// hashing in this method.
        /// </summary>
        public bool IsPasswordValidForUser(Guid sessionToken, Guid userId, string password)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.ResetUsIsPasswordValidForUsererPassword() - sessionToken = {0}, userId = {1}", sessionToken, userId), null);

            List<SqlParameter> parms = new List<SqlParameter>()
            { 
                new SqlParameter() { ParameterName = "id", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "password", SqlDbType = SqlDbType.NVarChar, Value = password },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            int returnValue = 0;
            if (int.TryParse(this.ExecuteScalar("usp_IsPasswordValidForUser", parms).ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out returnValue) && returnValue > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null unless exactly one table with one row comes back. BlobData is returned as
        /// the stored text, with DBNull becoming an empty string; ID and UserId must hold GUID
        /// text.
        /// </summary>
        public IFittingPreference GetUserPreferences(Guid sessionToken, string moduleId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.GetUserPreferences() - sessionToken = {0}, moduleId = {1}", sessionToken, moduleId), null);

            FittingPreference preferences = null;

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "moduleId", SqlDbType = SqlDbType.NVarChar, Value = moduleId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            using (DataSet results = new DataSet())
            {
                // The procedure is keyed by module id and session token, so which user's
                // preferences come back is resolved from the token.
                this.ExecuteStoredProcedure("usp_GetUserPreferences", parms, results);

                if (results.Tables.Count == 1 && results.Tables[0].Rows.Count == 1)
                {
                    var row = results.Tables[0].Rows[0];

                    // Create a new patient data container to hold patient information
                    preferences = new FittingPreference();
                    preferences.Id = new Guid(row["ID"].ToString());
                    preferences.ModuleId = row["ModuleID"].ToString();
                    preferences.BlobData = row["BlobData"].ToString();
                    preferences.UserId = new Guid(row["UserId"].ToString());
                }

                return preferences;
            }
        }

        /// <summary>
        /// The whole blob is included in the debug log message before it is saved.
        /// </summary>
        public void SaveUserPreferences(Guid sessionToken, string moduleId, string blobData)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.SaveUserPreferences() - sessionToken = {0}, moduleId = {1}, blobData = {2}", sessionToken, moduleId, blobData), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "moduleId", SqlDbType = SqlDbType.NVarChar, Value = moduleId },
                new SqlParameter() { ParameterName = "blobData", SqlDbType = SqlDbType.NVarChar, Value = blobData },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_SaveUserPreferences", parms);
        }

        /// <summary>
        /// Both the target user id and the session token are sent; the procedure decides whose
        /// acceptance is recorded.
        /// </summary>
        public void AcceptEulaForUser(Guid sessionToken, Guid userId)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.AcceptEulaForUser() - sessionToken = {0}, userId = {1}", sessionToken, userId), null);

            List<SqlParameter> parms = new List<SqlParameter>() 
            { 
                new SqlParameter() { ParameterName = "userId", SqlDbType = SqlDbType.UniqueIdentifier, Value = userId },
                new SqlParameter() { ParameterName = "sessionToken", SqlDbType = SqlDbType.UniqueIdentifier, Value = sessionToken }
            };

            this.ExecuteNonQuery("usp_AcceptEulaForUser", parms);
        }

        /// <summary>
        /// Stores 1 or 0 as an integer setting, which is the form Login converts back with
        /// Convert.ToInt32 and then Convert.ToBoolean.
        /// </summary>
        public void SetShowCloudDialog(Boolean show)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.SetShowCloudDialog() - show = {0}", show), null);

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "settingName", SqlDbType = SqlDbType.NVarChar, Value = "ShowCloudDialog" },
                new SqlParameter() { ParameterName = "settingValue", SqlDbType = SqlDbType.Int, Value = show ? 1 : 0 },
                new SqlParameter() { ParameterName = "settingDescription", SqlDbType = SqlDbType.NVarChar, Value = "Setting to determine if the Show Connect to Cloud dialog will be shown after logging in." }
            };
            this.ExecuteNonQuery("usp_UpdateDatabaseSettingInt", parms);
        }

        /// <summary>
        /// Same integer encoding as SetShowCloudDialog, under the ShowWelcomeDialog name that Login
        /// reads.
        /// </summary>
        public void SetShowWelcomeDialog(Boolean show)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.SetShowWelcomeDialog() - show = {0}", show), null);

            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter() { ParameterName = "settingName", SqlDbType = SqlDbType.NVarChar, Value = "ShowWelcomeDialog" },
                new SqlParameter() { ParameterName = "settingValue", SqlDbType = SqlDbType.Int, Value = show ? 1 : 0 },
                new SqlParameter() { ParameterName = "settingDescription", SqlDbType = SqlDbType.NVarChar, Value = "Setting to determine if the Welcome dialog will be shown after logging in." }
            };
            this.ExecuteNonQuery("usp_UpdateDatabaseSettingInt", parms);
        }

        /// <summary>
        /// A null scalar gives an empty string. A DBNull scalar also ends up empty, because its
        /// ToString is empty.
        /// </summary>
        public string GetMostRecentUsername()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.GetMostRecentUsername()", null);

            object result = this.ExecuteScalar("usp_GetMostRecentUsername");

            if (result != null)
            {
                return result.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Tables[0] is read without a check. The dictionary is empty unless exactly one row comes
        /// back, so callers must check for the UserCount and NonAdminCount keys before indexing.
        /// </summary>
        public Dictionary<string, int> GetUserCountInfo()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.GetUserCountInfo()", null);

            using (DataSet results = new DataSet())
            {
                Dictionary<string, int> result = new Dictionary<string, int>();

                this.ExecuteStoredProcedure("usp_GetUserCountInfo", null, results);

                if (results.Tables[0].Rows.Count == 1)
                {
                    var row = results.Tables[0].Rows[0];
                    result.Add("UserCount", Convert.ToInt32(row["UserCount"], CultureInfo.InvariantCulture));
                    result.Add("NonAdminCount", Convert.ToInt32(row["NonAdminCount"], CultureInfo.InvariantCulture));
                }

                return result;
            }
        }

        /// <summary>
        /// Runs from the CompanyId, EncryptionKey and DataEncryptionService getters whenever their
        /// field is null. Both fields are replaced on every run. If LoadEncryptionInfo throws,
        /// neither field changes and the next getter call tries again.
        /// </summary>
        private void Initialize()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.Initialize()", null);
            _encryptionInfo = this.LoadEncryptionInfo();
            _encryptionServiceProvider = new DataEncryptionService(_encryptionInfo);
        }

        /// <summary>
        /// Uses its own connection instead of the inherited helpers; SqlDataAdapter.Fill opens the
        /// closed connection and closes it again. Returns null when the procedure gives anything
        /// other than one table; with one table, Rows[0] must exist. Any failure is logged and
        /// rethrown as a general Exception wrapping the original as InnerException, including a
        /// missing row or a non-GUID CompanyId.
        /// </summary>
        private IEncryptionInfo LoadEncryptionInfo()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB SqlPatientBaseDataProvider.LoadEncryptionInfo()", null);

            IEncryptionInfo encryptionInfo = null;

            using (SqlConnection cn = new SqlConnection(this.ConnectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = cn;
                cmd.CommandText = "usp_LoadCompanyData";
                cmd.CommandType = CommandType.StoredProcedure;

                try
                {
                    // Both the DataSet and the adapter are disposed before the method returns, and
                    // only the two string values copied out of the row survive.
                    using (DataSet ds = new DataSet())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            da.Fill(ds);

                        if (ds.Tables.Count == 1)
                        {
                            encryptionInfo = new EncryptionInfo()
                            {
                                EncryptionKey = ds.Tables[0].Rows[0]["EncryptionKey"].ToString(),
                                Id = new Guid(ds.Tables[0].Rows[0]["CompanyId"].ToString())
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    string innerExMessage = string.Empty;
                    if (ex.InnerException != null)
                    {
                        innerExMessage = ex.InnerException.Message;
                    }

                    BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.LoadEncryptionInfo(). Initialization failed. Could not load data encryption info from the database. Message = {0}, InnerException Message = {1}", ex.Message, innerExMessage), null);
                    throw new Exception("Initialization failed. Could not load data encryption info from the database. See inner exception for more details.", ex);
                }
            }

            return encryptionInfo;
        }

        /// <summary>
        /// Maps the first table's rows into Client objects and the optional second table into
        /// counts. Clients stays null when the first table has no rows, while ResultCount and
        /// LocalCount keep their defaults. Each client's birth date is decrypted, so the first
        /// non-null BirthDate triggers Initialize. SessionCount of DBNull becomes 0, but the other
        /// flag columns must be non-null.
        /// </summary>
        private ISearchResult FillSearchResults(DataSet searchData)
        {
            SearchResult results = new SearchResult();
            List<IClient> clients = null;

            // Tables[0] is read without a check, so callers that may receive zero tables must test
            // Tables.Count first, as the search methods do.
            foreach (DataRow row in searchData.Tables[0].Rows)
            {
                if (clients == null)
                {
                    clients = new List<IClient>();
                }

                // Create a new patient data container to hold patient information
                Client patientData = new Client();
                patientData.Id = new Guid(row["Id"].ToString());
                patientData.CompanyId = new Guid(row["CompanyId"].ToString());
                patientData.FirstName = row["FirstName"].ToString();
                patientData.LastName = row["LastName"].ToString();
                patientData.BirthDate = this.GetDateTimeFromColumn(row, "BirthDate", true, false);
                patientData.Gender = this.GetGender(row["Gender"]);
                patientData.Active = Convert.ToBoolean(row["Active"], CultureInfo.InvariantCulture);
                patientData.HasChildren = Convert.ToBoolean(row["HasChildren"], CultureInfo.InvariantCulture);
                patientData.IsLocal = Convert.ToBoolean(row["IsLocal"], CultureInfo.InvariantCulture);
                patientData.ImportedFromPh = Convert.ToBoolean(row["ImportedFromPH"], CultureInfo.InvariantCulture);
                patientData.SessionCount = row["SessionCount"] == DBNull.Value ? 0 : Convert.ToInt32(row["SessionCount"], CultureInfo.InvariantCulture);

                clients.Add(patientData);
            }

            results.Clients = clients;

            // We may not have a second table.. so if there isn't we'll leave the counts at their default state of 0
            if (searchData.Tables.Count == 2)
            {
                // When the second table is present it must contain a row, because Rows[0] is read
                // without a check.
                results.ResultCount = Convert.ToInt32(searchData.Tables[1].Rows[0]["TotalRows"], CultureInfo.InvariantCulture);

                results.LocalCount = Convert.ToInt32(searchData.Tables[1].Rows[0]["LocalRows"], CultureInfo.InvariantCulture);
            }

            return results;
        }

        /// <summary>
        /// Returns null for a null DataSet or an empty first table. It returns an empty list when
        /// rows exist but every one is a skipped obsolete audiogram, because the list is created
        /// before the skip check. Dates are treated as UTC and converted to local time.
        /// </summary>
        private List<IActionData> FillActionList(DataSet actionData)
        {
            List<IActionData> actionList = null;

            if (actionData != null)
            {
                foreach (DataRow row in actionData.Tables[0].Rows)
                {
                    if (actionList == null)
                    {
                        actionList = new List<IActionData>();
                    }

                    ActionData action = new ActionData();
                    action.Id = new Guid(row["ID"].ToString());
                    action.ClientId = new Guid(row["Client"].ToString());
                    action.OriginalId = row["OriginalID"] == DBNull.Value ? Guid.Empty : new Guid(row["OriginalID"].ToString());
                    action.LastModifiedDate = this.GetDateTimeFromColumn(row, "LastModifiedDate", false, true);
                    action.ActionGroup = this.GetDateTimeFromColumn(row, "ActionGroup", false, true);
                    action.Description = row["Description"].ToString();
                    action.ModuleId = Convert.ToInt32(row["ModuleID"], CultureInfo.InvariantCulture);
                    action.SerialNumber = row["SerialNumber"].ToString();
                    // The value goes int, then short, then enum. Under the default unchecked
                    // context, a number outside the short range wraps instead of throwing; for
                    // example, 70000 becomes 4464.
                    action.DataTypeCode = (ItemRecordType)(short)Convert.ToInt32(row["DataType_Code"], CultureInfo.InvariantCulture);
                    action.DataTypeFormat = Convert.ToInt32(row["DataType_Format"], CultureInfo.InvariantCulture);
                    action.DataTypeFormatExt = Convert.ToInt32(row["DataType_FormatExt"], CultureInfo.InvariantCulture);
                    action.PublicData = row["PublicData"].ToString();
                    action.PrivateData = row["PrivateData"].ToString();

                    // Audiograms in the obsolete format are logged and skipped.
                    if (action.DataTypeCode == ItemRecordType.TestAud && action.DataTypeFormat == 100)
                    {
                        BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Info($"Ignoring obsolete format {action.DataTypeFormat} audiogram (ID: {action.Id}, Modified: {action.LastModifiedDate}).", null);
                        continue;
                    }
                    else
                    {
                        // TestHint and TestAud actions keep the Side that ActionData gives them;
                        // every other type gets Binaural in either branch.
                        if (action.DataTypeCode != ItemRecordType.TestHint &&
                            action.DataTypeCode != ItemRecordType.TestAud)
                        {
                            if (action.DataTypeCode == ItemRecordType.HAListSettingTest ||
                                action.DataTypeCode == ItemRecordType.HAListOptionTest ||
                                action.DataTypeCode == ItemRecordType.HAListResultTest)
                            {
                                action.Side = FittingSide.Binaural;
                            }
                            else
                            {
                                action.Side = FittingSide.Binaural;
                            }
                        }

                        // FirstName and LastName come from the action row's own columns.
                        // LastModifiedBy must hold GUID text, or new Guid throws.
                        action.LastModifiedBy = new LastModifiedBy()
                        {
                            Id = new Guid(row["LastModifiedBy"].ToString()),
                            FirstName = row["FirstName"].ToString(),
                            LastName = row["LastName"].ToString()
                        };

                        // Inflate failures are logged and the action is still returned with the
                        // text as read from the database. If the public blob inflates and the
                        // private one throws, the action keeps the inflated public data and the
                        // stored private data.
                        try
                        {
                            action.PublicData = DataUtilities.InflateData(action.PublicData);
                            action.PrivateData = DataUtilities.InflateData(action.PrivateData);
                        }
                        catch (Exception ex)
                        {
                            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlPatientBaseDataProvider.FillActionList(). Could not uncompress action data: {0}", ex.Message), ex);
                        }

                        actionList.Add(action);
                    }
                }
            }

            return actionList;
        }

        /// <summary>
        /// Returns DateTime.MinValue for a null row, a missing column or DBNull. A failed TryParse
        /// also gives MinValue, because the out value is then set to default. Encrypted columns
        /// must hold byte arrays, or the cast throws.
        /// </summary>
        private DateTime GetDateTimeFromColumn(DataRow row, string columnName, bool dataIsEncrypted, bool convertFromUtcTime)
        {
            if (row == null) 
                return DateTime.MinValue;

            // Row has the column and it has some valid data...
            if (row.Table.Columns.Contains(columnName) && row[columnName] != DBNull.Value)
            {
                DateTime convertedDateTime;
                if (dataIsEncrypted)
                {
                    // The decrypted text is parsed with the invariant culture, matching the
                    // "MM/dd/yyyy HH:mm:ss" form AddPatient and UpdatePatient write.
                    DateTime.TryParse(this.DataEncryptionService.DecryptFromStorage((byte[])row[columnName]), CultureInfo.InvariantCulture, DateTimeStyles.None, out convertedDateTime);
                }
                else
                {
                    if (row[columnName] is DateTime)
                    {
                        convertedDateTime = (DateTime)row[columnName];
                    }
                    else
                    {
                        // Non-DateTime plain values are parsed with the current culture, so the
                        // same text can read differently on machines with other regional settings.
                        DateTime.TryParse(row[columnName].ToString(), out convertedDateTime);
                    }
                }

                // The value is relabeled as UTC and converted to local time; for example, 12:00
                // comes back as 14:00 on a machine at UTC+2. A MinValue result is converted too.
                // West of UTC, ToLocalTime clamps it to DateTime.MinValue; east of UTC it becomes
                // a small time such as 02:00 on the first day.
                if (convertFromUtcTime)
                {
                    // Change the kind of date so it is seen as UTC and can be converted to local time...
                    return DateTime.SpecifyKind(convertedDateTime, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    return convertedDateTime;
                }
            }

            // Invalid data... return the minimum time
            return DateTime.MinValue;
        }

        /// <summary>
        /// Casts the numeric column straight to Gender without validation. DBNull throws
        /// InvalidCastException, and an undefined number becomes an unnamed Gender value.
        /// </summary>
        private Gender GetGender(object columnData)
        {
            return (Gender)Convert.ToInt32(columnData, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps every row to a Client with decrypted contact fields and birth date for export; Id,
        /// CompanyId, ParentId and the flags are not filled. Returns a list that is never null,
        /// empty when the procedure yields no single table. The empty parameter list means no
        /// session token or filter is sent.
        /// </summary>
        public List<IClient> GetClientsForExport()
        {
            List<SqlParameter> parms = new List<SqlParameter>()
            {
            };
            using (DataSet results = new DataSet())
            {
                this.ExecuteStoredProcedure("usp_GetClientsForExport", parms, results);

                List<IClient> clients = new List<IClient>();
                if (results.Tables.Count == 1)
                {
                    foreach (DataRow row in results.Tables[0].Rows)
                    {
                        Client client;
                        client = new Client();
                        client.FirstName = row["FirstName"].ToString();
                        client.LastName = row["LastName"].ToString();
                        client.BirthDate = this.GetDateTimeFromColumn(row, "BirthDate", true, false);
                        client.HomePhone = row["HomePhone"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["HomePhone"]);
                        client.MobilePhone = row["MobilePhone"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["MobilePhone"]);
                        client.WorkPhone = row["WorkPhone"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["WorkPhone"]);
                        client.Gender = this.GetGender(row["Gender"]);
                        client.SocialSecurityNumber = row["SocialSecurityNumber"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["SocialSecurityNumber"]);
                        client.Occupation = row["Occupation"].ToString();
                        client.AddressLine1 = row["AddressLine1"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["AddressLine1"]);
                        client.AddressLine2 = row["AddressLine2"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["AddressLine2"]);
                        client.City = row["City"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["City"]);
                        client.State = row["State"].ToString();
                        client.PostalCode = row["PostalCode"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["PostalCode"]);
                        client.Country = row["Country"].ToString();
                        client.EmailAddress = row["EmailAddress"] == DBNull.Value ? String.Empty : this.DataEncryptionService.DecryptFromStorage((byte[])row["EmailAddress"]);
                        client.Comments = row["Comments"].ToString();
                        clients.Add(client);
                    }
                }
                return clients;
            }
        }
    }
}
