/*
 * Reads a source patient database through stored procedures and turns each result row into import
 * objects. FetchData must run first: it checks the connection string, builds the decryption
 * service from company data, then fills Users, ClientList, DatabaseSettings, ClientsRecents and
 * FittingPreferences in that order, raising ImportProgress before each step. Clients are only
 * listed by ID at that stage; a caller then loads each one with GetClientData and its fitting
 * actions with GetActionsForClient, and GetClientData relies on the decryption service FetchData
 * set up. Every query goes through GetData, which opens a fresh connection per call.
 */
using Microsoft.Data.SqlClient;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    /// <summary>
    /// Its state is the connection string, the decryption service and the lists filled by
    /// FetchData. Each list is created on the first row of its query, so it stays null when the
    /// query returns no rows. The lists are never cleared, so a second FetchData call appends to
    /// them instead of replacing them.
    /// </summary>
    public class PbDataProvider : IPbDataProvider
    {
        /// <summary>
        /// Assigned only by InitializeEncryptionService, which FetchData calls; GetClientData
        /// dereferences it for every non-null encrypted column, so it must be set before clients
        /// are loaded.
        /// </summary>
        private DataEncryptionService _encryptionService;

        #region Properties

        /// <summary>
        /// Must be set before FetchData; each query opens its own connection from this string.
        /// </summary>
        public string ConnectionString { get; set; }

        public DatabaseType DatabaseType { get; set; }
        /// <summary>
        /// Raised at the start of each fetch step in FetchData, on the calling thread, with the
        /// ImportEvent that names the step.
        /// </summary>
        public event EventHandler<ImportProgressEventArgs> ImportProgress;
        public List<IUserConflictData> UserConflicts { get; set; }

        public List<IPbUser> Users { get; set; }

        public List<IPbDatabaseSetting> DatabaseSettings { get; set; }

        public List<IPbClientsRecent> ClientsRecents { get; set; }

        public List<IPbFittingPreference> FittingPreferences { get; set; }

        /// <summary>
        /// Filled by FetchClients with boxed Guid values, one per source client, which can be
        /// passed unchanged to GetClientData.
        /// </summary>
        public List<object> ClientList { get; set; }

        /// <summary>
        /// Loads the fitting actions of one client and maps each row to a PbActionData.
        /// client.SourceId must be text the Guid constructor can parse, such as the ID string
        /// GetClientData stores; otherwise it throws before any query runs. Returns null, not an
        /// empty list, when the procedure yields no rows.
        /// </summary>
        public List<IPbActionData> GetActionsForClient(IPbClient client)
        {
            List<IPbActionData> Actions = null;

            var parameters = new List<SqlParameter>()
            {
                new SqlParameter()
                {
                    ParameterName = "clientId",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = new Guid(client.SourceId)
                }
            };

            DataTable results = this.GetData("usp_PbExportFittingActions", parameters);
            if (results != null && results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)
                {
                    if (Actions == null)
                    {
                        Actions = new List<IPbActionData>();
                    }

                    IPbActionData data = new PbActionData();

                    data.SourceId = row["ID"].ToString();
                    // DBNull.ToString() gives an empty string, which the Guid constructor rejects,
                    // so each nullable column is tested first and its property left at the default
                    // when null.
                    if (row["OriginalID"] != DBNull.Value)
                    {
                        data.OriginalId = new Guid(row["OriginalID"].ToString());
                    }

                    data.SourceClientId = row["Client"].ToString();

                    if (row["Description"] != DBNull.Value)
                    {
                        data.Description = row["Description"].ToString();
                    }

                    // ModuleID, DataType_Code, DataType_Format and ActionGroup are read without a
                    // DBNull check; a null in any of them makes the Convert call throw
                    // InvalidCastException and ends the whole method.
                    data.ModuleId = Convert.ToInt32(row["ModuleID"], CultureInfo.InvariantCulture);
                    // The integer is cast to ItemRecordType without a range check, so a code with
                    // no matching member still becomes an enum value.
                    data.DataTypeCode = (ItemRecordType)Convert.ToInt32(row["DataType_Code"], CultureInfo.InvariantCulture);
                    data.DataTypeFormat = Convert.ToInt32(row["DataType_Format"], CultureInfo.InvariantCulture);

                    if (row["DataType_FormatExt"] != DBNull.Value)
                    {
                        data.DataTypeFormatExt = Convert.ToInt32(row["DataType_FormatExt"], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // A null format extension leaves DataTypeFormatExt at its default and sets
                        // this flag, so the consumer can tell a stored null apart from a stored
                        // zero.
                        data.DataTypeFormatExtWasNull = true;
                    }

                    data.ActionGroup = Convert.ToDateTime(row["ActionGroup"], CultureInfo.InvariantCulture);

                    if (row["SerialNumber"] != DBNull.Value)
                    {
                        data.SerialNumber = row["SerialNumber"].ToString();
                    }

                    // Only Id is set on the LastModifiedBy object; the column must hold Guid text
                    // or the constructor throws.
                    data.LastModifiedBy = new LastModifiedBy() { Id = new Guid(row["LastModifiedBy"].ToString()) };
                    data.LastModifiedDate = Convert.ToDateTime(row["LastModifiedDate"], CultureInfo.InvariantCulture);

                    if (row["PublicData"] != DBNull.Value)
                    {
                        // PublicData and PrivateData arrive as text and go through
                        // DataUtilities.InflateData; a null column leaves the property unset
                        // rather than inflating an empty string.
                        data.PublicData = DataUtilities.InflateData(row["PublicData"].ToString());
                    }

                    if (row["PrivateData"] != DBNull.Value)
                    {
                        data.PrivateData = DataUtilities.InflateData(row["PrivateData"].ToString());
                    }

                    if (row["MachineID"] != DBNull.Value)
                    {
                        data.MachineId = new Guid(row["MachineID"].ToString());
                    }

                    if (row["OriginalClient"] != DBNull.Value)
                    {
                        data.OriginalClientId = new Guid(row["OriginalClient"].ToString());
                    }

                    Actions.Add(data);
                }
            }

            return Actions;
        }

        #endregion

        #region Data retrieval functions

        /// <summary>
        /// Fails with ArgumentException when no connection string is set, before logging or
        /// touching the database. The encryption service is built first because GetClientData
        /// decrypts columns with it afterwards; the remaining fetches each run one procedure and
        /// don't read each other's results. An exception in any step stops the sequence, leaving
        /// earlier lists filled and later ones as they were.
        /// </summary>
        public void FetchData()
        {
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                throw new ArgumentException("The connection string for the source database has not been specified.", "ConnectionString");
            }

            BasicLogManager.GetLogger(typeof(PbDataProvider)).Info("PB PbDataProvider.FetchData - Starting.");

            this.InitializeEncryptionService();
            this.FetchUsers();
            this.FetchClients();
            this.FetchDatabaseSettings();
            this.FetchClientsRecents();
            this.FetchFittingPreferences();
        }

        /// <summary>
        /// The delegate is copied to a local before the null test so that a handler removed on
        /// another thread between the test and the call can't cause a NullReferenceException.
        /// </summary>
        protected virtual void OnImportProgress(ImportProgressEventArgs e)
        {
            EventHandler<ImportProgressEventArgs> handler = this.ImportProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        private void FetchUsers()
        {
            this.OnImportProgress(new ImportProgressEventArgs(ImportEvent.FetchUsers));

            // Passing null for the parameters runs the procedure with no arguments.
            DataTable results = this.GetData("usp_PbExportUsers", null);
            if (results != null && results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)
                {
                    if (Users == null)
                    {
                        Users = new List<IPbUser>();
                    }

                    IPbUser user = new PbUser();
                    user.SourceId = row["ID"].ToString();
                    user.Username = row["Username"].ToString();
                    user.Password = row["Password"].ToString();
                    user.FirstName = row["FirstName"].ToString();
                    user.LastName = row["LastName"].ToString();
                    // Enum.Parse accepts either a member name or a numeric string for Role; text
                    // matching neither throws ArgumentException.
                    user.Role = (PatientBaseRole)Enum.Parse(typeof(PatientBaseRole), row["Role"].ToString());
                    // The flag is converted from its string form: a bit column renders as "True"
                    // or "False", which Convert.ToBoolean parses case-insensitively, while text
                    // such as "1" would throw FormatException.
                    user.EulaSigned = Convert.ToBoolean(row["EULASigned"].ToString(), CultureInfo.InvariantCulture);
                    // Here LastModifiedBy is stored as a bare Guid, whereas actions and clients
                    // wrap it in a LastModifiedBy object.
                    user.LastModifiedBy = new Guid(row["LastModifiedBy"].ToString());
                    user.LastModifiedDate = Convert.ToDateTime(row["LastModifiedDate"], CultureInfo.InvariantCulture);
                    user.Active = Convert.ToBoolean(row["Active"].ToString(), CultureInfo.InvariantCulture);

                    Users.Add(user);
                }
            }
        }

        /// <summary>
        /// Collects only client IDs, parsing each to a Guid; an ID that isn't valid Guid text makes
        /// the constructor throw FormatException. Full client rows are loaded one at a time through
        /// GetClientData.
        /// </summary>
        private void FetchClients()
        {
            this.OnImportProgress(new ImportProgressEventArgs(ImportEvent.FetchClients));

            // Get all the client IDs.

            DataTable results = this.GetData("usp_PbExportClientList", null);
            if (results != null && results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)
                {
                    if (ClientList == null)
                    {
                        ClientList = new List<object>();
                    }

                    Guid id = new Guid(row["ID"].ToString());

                    ClientList.Add(id);
                }
            }
        }

        /// <summary>
        /// Loads one client by ID and decrypts its protected columns. clientId is passed straight
        /// through as a UniqueIdentifier parameter, so it should be a Guid such as those in
        /// ClientList. A client is built only when exactly one row comes back; zero or several rows
        /// give null.
        /// </summary>
        public IPbClient GetClientData(object clientId)
        {
            IPbClient client = null;

            var parameters = new List<SqlParameter>()
            {
                new SqlParameter()
                {
                    ParameterName = "clientId",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = clientId
                }
            };

            DataTable results = this.GetData("usp_PbExportClientData", parameters);

            if (results != null && results.Rows.Count == 1)
            {
                DataRow row = results.Rows[0];

                client = new PbClient();
                // SourceId keeps the ID as text, which GetActionsForClient later turns back into a
                // Guid.
                client.SourceId = row["ID"].ToString();

                if (row["ParentID"] != DBNull.Value)
                {
                    client.ParentId = new Guid(row["ParentID"].ToString());
                }

                client.CompanyId = new Guid(row["CompanyID"].ToString());

                if (row["FirstName"] != DBNull.Value)
                {
                    client.FirstName = row["FirstName"].ToString();
                }

                client.LastName = row["LastName"].ToString();

                if (row["MiddleName"] != DBNull.Value)
                {
                    client.MiddleName = row["MiddleName"].ToString();
                }

                // A stored birthdate is decrypted and parsed; a null one leaves BirthDate at its
                // default and sets BirthdateWasNull so the consumer can tell the two apart.
                if (row["Birthdate"] != DBNull.Value)
                {
                    client.BirthDate = this.DecryptBirthdate(row, "Birthdate");
                }
                else
                {
                    client.BirthdateWasNull = true;
                }

                if (row["HomePhone"] != DBNull.Value)
                {
                    // Encrypted columns are read as byte arrays; the as cast yields null rather
                    // than throwing if the column holds some other type, and that value goes to
                    // DecryptFromStorage.
                    client.HomePhone = this._encryptionService.DecryptFromStorage(row["HomePhone"] as byte[]);
                }

                if (row["MobilePhone"] != DBNull.Value)
                {
                    client.MobilePhone = this._encryptionService.DecryptFromStorage(row["MobilePhone"] as byte[]);
                }

                if (row["WorkPhone"] != DBNull.Value)
                {
                    client.WorkPhone = this._encryptionService.DecryptFromStorage(row["WorkPhone"] as byte[]);
                }

                // Gender goes through its string form to Int16 and is then cast to the enum: a
                // stored 2 becomes "2", then 2, then (Gender)2, with no check that the value is a
                // defined member.
                client.Gender = (Gender)Convert.ToInt16(row["Gender"].ToString(), CultureInfo.InvariantCulture);

                if (row["SocialSecurityNumber"] != DBNull.Value)
                {
                    client.SocialSecurityNumber = this._encryptionService.DecryptFromStorage(row["SocialSecurityNumber"] as byte[]);
                }

                if (row["AddressLine1"] != DBNull.Value)
                {
                    client.AddressLine1 = this._encryptionService.DecryptFromStorage(row["AddressLine1"] as byte[]);
                }

                if (row["AddressLine2"] != DBNull.Value)
                {
                    client.AddressLine2 = this._encryptionService.DecryptFromStorage(row["AddressLine2"] as byte[]);
                }

                if (row["City"] != DBNull.Value)
                {
                    client.City = this._encryptionService.DecryptFromStorage(row["City"] as byte[]);
                }

                // State, Country, Occupation and Comments are copied as plain text without
                // decryption, unlike the address and contact columns around them.
                if (row["State"] != DBNull.Value)
                {
                    client.State = row["State"].ToString();
                }

                if (row["PostalCode"] != DBNull.Value)
                {
                    client.PostalCode = this._encryptionService.DecryptFromStorage(row["PostalCode"] as byte[]);
                }

                if (row["Country"] != DBNull.Value)
                {
                    client.Country = row["Country"].ToString();
                }

                if (row["EmailAddress"] != DBNull.Value)
                {
                    client.EmailAddress = this._encryptionService.DecryptFromStorage(row["EmailAddress"] as byte[]);
                }

                if (row["Occupation"] != DBNull.Value)
                {
                    client.Occupation = row["Occupation"].ToString();
                }

                if (row["Comments"] != DBNull.Value)
                {
                    client.Comments = row["Comments"].ToString();
                }

                // Active and ImportedFromPH have no DBNull check, so a null in either makes
                // Convert.ToBoolean throw InvalidCastException.
                client.Active = Convert.ToBoolean(row["Active"], CultureInfo.InvariantCulture);

                client.LastModifiedBy = new LastModifiedBy() { Id = new Guid(row["LastModifiedBy"].ToString()) };
                client.LastModifiedDate = Convert.ToDateTime(row["LastModifiedDate"], CultureInfo.InvariantCulture);

                if (row["MachineID"] != DBNull.Value)
                {
                    client.MachineId = new Guid(row["MachineID"].ToString());
                }

                if (row["OriginalMachineID"] != DBNull.Value)
                {
                    client.OriginalMachineId = new Guid(row["OriginalMachineID"].ToString());
                }

                // Unlinked and MergedWithParent follow the Birthdate pattern: a null sets the
                // matching WasNull flag instead of a value.
                if (row["Unlinked"] != DBNull.Value)
                {
                    client.Unlinked = Convert.ToBoolean(row["Unlinked"], CultureInfo.InvariantCulture);
                }
                else
                {
                    client.UnlinkedWasNull = true;
                }

                if (row["MergedWithParent"] != DBNull.Value)
                {
                    client.MergedWithParent = Convert.ToBoolean(row["MergedWithParent"], CultureInfo.InvariantCulture);
                }
                else
                {
                    client.MergedWithParentWasNull = true;
                }

                if (row["MostRecentActionDate"] != DBNull.Value)
                {
                    client.MostRecentActionDate = Convert.ToDateTime(row["MostRecentActionDate"], CultureInfo.InvariantCulture);
                }

                client.ImportedFromPh = Convert.ToBoolean(row["ImportedFromPH"], CultureInfo.InvariantCulture);
            }

            return client;
        }

        private void FetchDatabaseSettings()
        {
            this.OnImportProgress(new ImportProgressEventArgs(ImportEvent.FetchDatabaseSettings));

            DataTable results = this.GetData("usp_pbExportDatabaseSettings", null);
            if (results != null && results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)
                {
                    if (DatabaseSettings == null)
                    {
                        DatabaseSettings = new List<IPbDatabaseSetting>();
                    }

                    IPbDatabaseSetting setting = new PbDatabaseSettings();

                    setting.SettingName = row["SettingName"].ToString();

                    if (row["StringValue"] != DBNull.Value)
                    {
                        setting.StringValue = row["StringValue"].ToString();
                    }

                    // IntValue is set to null explicitly for a DBNull column, so the setting keeps
                    // the difference between no number and zero: DBNull gives null, a stored 0
                    // gives 0.
                    if (row["IntValue"] == DBNull.Value)
                    {
                        setting.IntValue = null;
                    }
                    else
                    {
                        setting.IntValue = Convert.ToInt32(row["IntValue"], CultureInfo.InvariantCulture);
                    }

                    if (row["Description"] != DBNull.Value)
                    {
                        setting.Description = row["Description"].ToString();
                    }

                    DatabaseSettings.Add(setting);
                }
            }
        }

        /// <summary>
        /// Each row links a client to a user with the time it was used; all three IDs must be
        /// non-null Guid text or the Guid constructor throws.
        /// </summary>
        private void FetchClientsRecents()
        {
            this.OnImportProgress(new ImportProgressEventArgs(ImportEvent.FetchClientsRecent));

            DataTable results = this.GetData("usp_PbExportClientsRecent", null);
            if (results != null && results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)
                {
                    if (ClientsRecents == null)
                    {
                        ClientsRecents = new List<IPbClientsRecent>();
                    }

                    IPbClientsRecent recent = new PbClientsRecent();

                    recent.Id = new Guid(row["ID"].ToString());
                    recent.ClientId = new Guid(row["Client"].ToString());
                    recent.UserId = new Guid(row["UserID"].ToString());
                    recent.UseDate = Convert.ToDateTime(row["UseDate"], CultureInfo.InvariantCulture);

                    ClientsRecents.Add(recent);
                }
            }
        }

        private void FetchFittingPreferences()
        {
            this.OnImportProgress(new ImportProgressEventArgs(ImportEvent.FetchFittingPreferences));

            DataTable results = this.GetData("usp_PbExportFittingPreferences", null);
            if (results != null && results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)
                {
                    if (FittingPreferences == null)
                    {
                        FittingPreferences = new List<IPbFittingPreference>();
                    }

                    IPbFittingPreference pref = new PbFittingPreference();

                    pref.Id = new Guid(row["ID"].ToString());
                    // ModuleID is kept as text here, while GetActionsForClient reads its ModuleID
                    // column as an integer.
                    pref.ModuleId = row["ModuleID"].ToString();
                    pref.UserId = new Guid(row["UserID"].ToString());

                    if (row["BlobData"] != DBNull.Value)
                    {
                        // BlobData is stored through ToString; a null leaves PreferenceData null.
                        pref.PreferenceData = row["BlobData"].ToString();
                    }

                    FittingPreferences.Add(pref);
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Runs a stored procedure on a new connection and returns the first result table.
        /// SqlDataAdapter.Fill opens the closed connection itself and closes it when done; the
        /// finally block and the using statement close and dispose it on any other path. If the
        /// procedure returns no result set, ds.Tables[0] throws, so callers see an exception rather
        /// than a null table.
        /// </summary>
        private DataTable GetData(string procedureName, List<SqlParameter> parameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand cmd = new SqlCommand
                {
                    Connection = conn,
                    CommandText = procedureName,
                    CommandType = CommandType.StoredProcedure
                };

                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                }

                try
                {
                    DataSet ds = new DataSet();
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds);
                    }
                    return ds.Tables[0];
                }
                catch (SqlException ex)
                {
                    string message = String.Format(CultureInfo.InvariantCulture, "PatientBaseDataAccessBase.ExecuteNonQuery(): {0}", ex.Message);
                    BasicLogManager.GetLogger(typeof(PbDataProvider)).Error(message);

                    // A bare throw rethrows the same SqlException with its original stack trace
                    // after the error has been logged; other exception types pass through
                    // unlogged.
                    throw;
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a birthdate column and parses the resulting text with the invariant culture. A
        /// null row, a missing column or a DBNull value returns DateTime.MinValue; decrypted text
        /// that DateTime.Parse can't read makes it throw FormatException.
        /// </summary>
        private DateTime DecryptBirthdate(DataRow row, string columnName)
        {
            if (row != null && row.Table.Columns.Contains(columnName))
            {
                if (row[columnName] != DBNull.Value)
                {
                    return DateTime.Parse(this._encryptionService.DecryptFromStorage((byte[])row[columnName]), CultureInfo.InvariantCulture);
                }
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Reads the company ID and encryption key from usp_LoadCompanyData, taking them from the
        /// first row of the result table. When the procedure returns any number of tables other
        /// than one, the method returns null. Any failure inside, including a connection error, an
        /// empty table, a missing column or an ID that isn't Guid text, is wrapped in a plain
        /// Exception with the original as InnerException.
        /// </summary>
        private IEncryptionInfo LoadEncryptionInfo()
        {
            IEncryptionInfo encryptionInfo = null;
            using (var conn = new SqlConnection(ConnectionString))
            {
                var cmd = new SqlCommand
                {
                    Connection = conn,
                    CommandText = "usp_LoadCompanyData",
                    CommandType = CommandType.StoredProcedure
                };

                try
                {
                    var ds = new DataSet();
                    using (var da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds);
                    }

                    if (ds.Tables.Count == 1)
                    {
                        encryptionInfo = new EncryptionInfo
                        {
                            EncryptionKey = ds.Tables[0].Rows[0]["EncryptionKey"].ToString(),
                            Id = new Guid(ds.Tables[0].Rows[0]["CompanyId"].ToString())
                        };
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Initialization failed. Could not load data encryption info from the database. See inner exception for more details.", ex);
                }
            }

            return encryptionInfo;
        }

        /// <summary>
        /// Replaces any previous service each time it runs; the info object, which may be null, is
        /// handed to the DataEncryptionService constructor as is.
        /// </summary>
        private void InitializeEncryptionService()
        {
            IEncryptionInfo encryptionInfo = this.LoadEncryptionInfo();
            this._encryptionService = new DataEncryptionService(encryptionInfo);
        }

        #endregion
    }
}
