/*
 * Imports clients and their fitting actions from a data provider into a SQL Server target database
 * through stored procedures. Create picks the cloud or local subclass, sets the provider,
 * connection string and a fresh error collection, then calls Initialize, which reads the company's
 * encryption key from the target so sensitive client fields can be encrypted before they are
 * stored. A subclass's RunImport drives ImportClients, which for each provider client fetches its
 * data and actions, assigns ids, and calls InsertClient and then InsertFittingAction. Each insert
 * builds a parameter list for ExecuteImportProcedure. Per-record failures are logged and collected
 * in ImportErrors rather than stopping the run, and a shared cancel flag is checked between
 * clients.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.SqlClient;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

public abstract class ImportEngine : IImportEngine
{
    /// <summary>
    /// Built from the key loaded by Initialize. EncryptDataForStorage dereferences it, so
    /// Initialize must run before any client insert.
    /// </summary>
    DataEncryptionService _encryptionService;
    /// <summary>
    /// Starts false and only Cancel sets it, to true. Nothing in this class clears it, so an engine
    /// once cancelled stays cancelled.
    /// </summary>
    bool _cancel;
    readonly object _cancelFlagLock = new object();

    public ImportEngine()
    {
        IsCancelled = false;
        // Imports run the optimization step by default; callers clear this property to skip it.
        OptimizeDatabaseAfterImport = true;
    }

    public event EventHandler<ImportProgressEventArgs> ImportProgress;
    public IDataProvider Provider { get; set; }

    public string ConnectionString { get; set; }
    public ImportErrors ImportErrors { get; set; }
    public bool OptimizeDatabaseAfterImport { get; set; }

    public static IImportEngine Create(IDataProvider provider, string targetDbconnectionString)
    {
        // DatabaseType.Cloud selects CloudImport; every other database type gets LocalImport.
        var importEngine = provider.DatabaseType == DatabaseType.Cloud ? new CloudImport() as IImportEngine : new LocalImport();

        importEngine.Provider = provider;
        importEngine.ConnectionString = targetDbconnectionString;
        importEngine.ImportErrors = new ImportErrors();

        // Must come after ConnectionString is set, because Initialize opens that connection to
        // load the encryption info. A failure in that load escapes Create.
        importEngine.Initialize();

        return importEngine;
    }

    public abstract void RunImport(Guid userId);

    public virtual void Initialize()
    {
        InitializeEncryptionService();
    }

    /// <summary>
    /// Read only between steps: ImportClients checks it before each client, so a client already in
    /// progress, with all its fitting actions, still finishes after Cancel.
    /// </summary>
    protected bool IsCancelled
    {
        get => _cancel;

        private set
        {
            lock (_cancelFlagLock)
            {
                _cancel = value;
            }
        }
    }

    public void Cancel()
    {
        IsCancelled = true;
    }

    protected void ImportClients()
    {
        // With no client list the import does nothing and raises no progress events.
        if (Provider.ClientList == null)
            return;

        var i = 0;
        var count = Provider.ClientList.Count;

        foreach (var pbClient in Provider.ClientList)
        {
            if (IsCancelled)
                return;

            IPbClient client = null;
            // Each client gets its own try block, so a failure is logged and recorded and the loop
            // moves on to the next client.
            try
            {
                // Progress fires before the client is fetched, with a 1-based position. For three
                // clients the events carry (3,1), (3,2) and (3,3), including clients that then
                // fail.
                OnImportProgress(new ImportProgressEventArgs(ImportEvent.ImportClients, count, ++i));

                client = Provider.GetClientData(pbClient);
                var actions = Provider.GetActionsForClient(client);

                // Setup client with specific parameters not from the DB.
                var clientId = GetId(client.SourceId);
                // This id is also stamped as ClientId on every fitting action of this client
                // below.
                client.Id = clientId;

                // Insert client and fitting actions ...
                InsertClient(client);
                // Reached only when InsertClient succeeded; if the client insert throws, none of
                // its actions are attempted.
                ImportFittingActions(actions, client.Id);
            }
            catch (Exception ex)
            {
                // client is still null when GetClientData itself threw. The log then shows an
                // empty Guid, and AddError, which ignores null, records nothing for that client.
                var sourceId = client == null ? Guid.Empty.ToString() : client.SourceId;

                BasicLogManager.GetLogger(typeof(CloudImport))
                               .Error(string.Format(CultureInfo.InvariantCulture, "PB ImportEngine.ImportClients(): Error importing client with id = {0}. Message = {1}", sourceId, ex.Message))
                    ;
                // T is inferred as the declared type IPbClient, so client failures are grouped
                // under that interface key.
                ImportErrors.AddError(client);
            }
        }
    }

    /// <summary>
    /// Each action is inserted on its own; one failure is logged and recorded under IPbActionData,
    /// and the remaining actions still run. The client row stays even if every action fails.
    /// </summary>
    void ImportFittingActions(List<IPbActionData> fittingActions, Guid clientId)
    {
        if (fittingActions == null)
            return;

        foreach (var fittingAction in fittingActions)
        {
            try
            {
                // Setup fitting action with specific parameters not from the DB.
                fittingAction.Id = GetId(fittingAction.SourceId);
                fittingAction.ClientId = clientId;

                // Insert fitting action ...
                InsertFittingAction(fittingAction);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(CloudImport))
                               .Error(
                                   string.Format(CultureInfo.InvariantCulture, "PB ImportEngine.ImportFittingActions(): Error importing fitting action for client with id = {0}. Message = {1}",
                                                 clientId, ex.Message))
                    ;
                ImportErrors.AddError(fittingAction);
            }
        }
    }

    /// <summary>
    /// Opens a new connection for each call and runs the named stored procedure; a null parameter
    /// list means no parameters. Exceptions from Open or ExecuteNonQuery propagate to the caller,
    /// and the using blocks dispose both the command and the connection.
    /// </summary>
    protected void ExecuteImportProcedure(string procedureName, List<SqlParameter> parameters)
    {
        using (var con = new SqlConnection(ConnectionString))
        using (var command = new SqlCommand())
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = procedureName;
            command.Connection  = con;

            if (parameters != null)
                command.Parameters.AddRange(parameters.ToArray());

            try
            {
                con.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                if (con.State == ConnectionState.Open)
                    con.Close();
            }
        }
    }

    /// <summary>
    /// Insert a new client record.
    /// </summary>
    /// <param name="client"></param>
    protected virtual void InsertClient(IPbClient client)
    {
        // Optional fields are added only when present, so an omitted parameter falls to the
        // procedure's declared default. SSN, birthdate, phones, address lines, city, postal code
        // and email are sent as encrypted VarBinary, while names, occupation, state, country and
        // comments are sent as plain NVarChar.
        var parameters = new List<SqlParameter> { new SqlParameter { ParameterName = "id",       SqlDbType     = SqlDbType.UniqueIdentifier, Value = client.Id } };

        if (client.ParentId != Guid.Empty)
            parameters.Add(new SqlParameter { ParameterName = "parentId",   SqlDbType = SqlDbType.UniqueIdentifier, Value = client.ParentId });

        if (client.FirstName != null)
            parameters.Add(new SqlParameter { ParameterName = "firstName",  SqlDbType = SqlDbType.NVarChar,         Value = client.FirstName });

        parameters.Add(new SqlParameter { ParameterName = "lastName", SqlDbType = SqlDbType.NVarChar, Value = client.LastName });

        if (client.MiddleName != null)
            parameters.Add(new SqlParameter { ParameterName = "middleName", SqlDbType = SqlDbType.NVarChar, Value = client.MiddleName });

        // The Gender enum is cast to its integer value for the SmallInt parameter.
        parameters.Add(new SqlParameter { ParameterName = "gender", SqlDbType = SqlDbType.SmallInt, Value = (int)client.Gender });

        if (client.SocialSecurityNumber != null)
            parameters.Add(new SqlParameter { ParameterName = "socialSecurityNumber", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.SocialSecurityNumber) });

        if (client.Occupation != null)
            parameters.Add(new SqlParameter { ParameterName = "occupation", SqlDbType = SqlDbType.NVarChar, Value = client.Occupation });

        // The date is formatted with the invariant culture (MM/dd/yyyy HH:mm:ss) before
        // encryption, so the stored text does not depend on the machine's locale.
        if (!client.BirthdateWasNull)
            parameters.Add(new SqlParameter { ParameterName = "birthdate", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.BirthDate.ToString(CultureInfo.InvariantCulture)) });

        // Covers two cases. With no source birthdate, only these two flags are sent. With a
        // birthdate equal to DateTime.MinValue, they are sent alongside the encrypted birthdate
        // above.
        if (client.BirthdateWasNull || client.BirthDate == DateTime.MinValue)
        {
            parameters.Add(new SqlParameter { ParameterName = "noBirthdateSet",      SqlDbType = SqlDbType.Bit,       Value = true });
            parameters.Add(new SqlParameter { ParameterName = "dateTimeMinBirthdate", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(DateTime.MinValue.ToString(CultureInfo.InvariantCulture)) });
        }

        if (client.HomePhone != null)
            parameters.Add(new SqlParameter { ParameterName = "homePhone", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.HomePhone) });

        if (client.MobilePhone != null)
            parameters.Add(new SqlParameter { ParameterName = "mobilePhone", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.MobilePhone) });

        if (client.WorkPhone != null)
            parameters.Add(new SqlParameter { ParameterName = "workPhone", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.WorkPhone) });

        if (client.AddressLine1 != null)
            parameters.Add(new SqlParameter { ParameterName = "addressLine1", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.AddressLine1) });

        if (client.AddressLine2 != null)
            parameters.Add(new SqlParameter { ParameterName = "addressLine2", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.AddressLine2) });

        if (client.City != null)
            parameters.Add(new SqlParameter { ParameterName = "city", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.City) });

        if (client.State != null)
            parameters.Add(new SqlParameter { ParameterName = "state", SqlDbType = SqlDbType.NVarChar, Value = client.State });

        if (client.PostalCode != null)
            parameters.Add(new SqlParameter { ParameterName = "postalCode", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.PostalCode) });

        if (client.Country != null)
            parameters.Add(new SqlParameter { ParameterName = "country", SqlDbType = SqlDbType.NVarChar, Value = client.Country });

        if (client.EmailAddress != null)
            parameters.Add(new SqlParameter { ParameterName = "emailAddress", SqlDbType = SqlDbType.VarBinary, Value = EncryptDataForStorage(client.EmailAddress) });

        if (client.Comments != null)
            parameters.Add(new SqlParameter { ParameterName = "comments", SqlDbType = SqlDbType.NVarChar, Value = client.Comments });

        parameters.Add(new SqlParameter { ParameterName = "active", SqlDbType = SqlDbType.Bit, Value = client.Active });

        if (!client.UnlinkedWasNull)
            parameters.Add(new SqlParameter { ParameterName = "unlinked", SqlDbType = SqlDbType.Bit, Value = client.Unlinked });

        if (!client.MergedWithParentWasNull)
            parameters.Add(new SqlParameter { ParameterName = "mergedWithParent", SqlDbType = SqlDbType.Bit, Value = client.MergedWithParent });

        // LastModifiedBy must be non-null or this line throws, which ImportClients catches and
        // records as a failed client. The id passes through GetUserIdForTargetDb, which subclasses
        // may remap.
        parameters.Add(new SqlParameter { ParameterName = "lastModifiedBy", SqlDbType = SqlDbType.UniqueIdentifier, Value = GetUserIdForTargetDb(client.LastModifiedBy.Id) });
        parameters.Add(new SqlParameter { ParameterName = "lastModifiedDate", SqlDbType = SqlDbType.DateTime, Value = client.LastModifiedDate });

        if (client.OriginalMachineId != Guid.Empty)
            parameters.Add(new SqlParameter { ParameterName = "originalMachineId", SqlDbType = SqlDbType.UniqueIdentifier, Value = client.OriginalMachineId });

        // Sent only when the client has an action date, and the later of the two dates wins. For
        // example, a client modified on day 10 with a last action on day 12 sends day 12.
        if (client.MostRecentActionDate != default(DateTime))
        {
            var recentActivityDate = client.LastModifiedDate > client.MostRecentActionDate ? client.LastModifiedDate : client.MostRecentActionDate;
            parameters.Add(new SqlParameter { ParameterName = "recentActivityDate", SqlDbType = SqlDbType.DateTime, Value = recentActivityDate });
        }

        parameters.Add(new SqlParameter { ParameterName = "importedFromPH", SqlDbType = SqlDbType.Bit, Value = client.ImportedFromPh });

        ExecuteImportProcedure("usp_PbImportClient", parameters);
    }

    /// <summary>
    /// Insert a new fitting action record.
    /// </summary>
    /// <param name="fittingAction"></param>
    protected virtual void InsertFittingAction(IPbActionData fittingAction)
    {
        // Id and ClientId are always sent; ClientId is the owning client's assigned Id, set by
        // ImportFittingActions.
        var parameters = new List<SqlParameter>
                         { new SqlParameter { ParameterName = "id",       SqlDbType     = SqlDbType.UniqueIdentifier, Value = fittingAction.Id },
                           new SqlParameter { ParameterName = "clientId", SqlDbType     = SqlDbType.UniqueIdentifier, Value = fittingAction.ClientId } };

        if (fittingAction.OriginalId != Guid.Empty)
            parameters.Add(new SqlParameter { ParameterName = "originalId", SqlDbType = SqlDbType.UniqueIdentifier, Value = fittingAction.OriginalId });

        if (fittingAction.Description != null)
            parameters.Add(new SqlParameter { ParameterName = "description", SqlDbType = SqlDbType.NVarChar, Value = fittingAction.Description });

        // ActionGroup is a DateTime value and is bound as a DateTime parameter.
        parameters.Add(new SqlParameter { ParameterName = "actionGroup", SqlDbType     = SqlDbType.DateTime, Value = fittingAction.ActionGroup });
        parameters.Add(new SqlParameter { ParameterName = "moduleId", SqlDbType        = SqlDbType.Int, Value      = fittingAction.ModuleId });

        if (fittingAction.SerialNumber != null)
            parameters.Add(new SqlParameter { ParameterName = "serialNumber", SqlDbType = SqlDbType.NVarChar, Value = fittingAction.SerialNumber });

        parameters.Add(new SqlParameter { ParameterName = "dataTypeCode", SqlDbType   = SqlDbType.Int, Value        = (int)fittingAction.DataTypeCode });
        parameters.Add(new SqlParameter { ParameterName = "dataTypeFormat", SqlDbType = SqlDbType.Int, Value        = fittingAction.DataTypeFormat });
        // DataTypeFormatExt is a plain int, so its WasNull flag decides whether the parameter is
        // sent at all.
        if (!fittingAction.DataTypeFormatExtWasNull)
            parameters.Add(new SqlParameter { ParameterName = "dataTypeFormatExt", SqlDbType = SqlDbType.Int, Value   = fittingAction.DataTypeFormatExt });

        // Public and private payloads pass through DataUtilities.CompressData before being bound
        // as NVarChar.
        if (fittingAction.PublicData != null)
            parameters.Add(new SqlParameter { ParameterName = "publicData", SqlDbType = SqlDbType.NVarChar, Value = DataUtilities.CompressData(fittingAction.PublicData) });

        if (fittingAction.PrivateData != null)
            parameters.Add(new SqlParameter { ParameterName = "privateData", SqlDbType = SqlDbType.NVarChar, Value = DataUtilities.CompressData(fittingAction.PrivateData) });

        parameters.Add(new SqlParameter { ParameterName = "lastModifiedBy", SqlDbType = SqlDbType.UniqueIdentifier, Value = GetUserIdForTargetDb(fittingAction.LastModifiedBy.Id) });
        parameters.Add(new SqlParameter { ParameterName = "lastModifiedDate", SqlDbType = SqlDbType.DateTime, Value = fittingAction.LastModifiedDate });

        if (fittingAction.OriginalClientId != Guid.Empty)
            parameters.Add(new SqlParameter { ParameterName = "originalClient", SqlDbType = SqlDbType.UniqueIdentifier, Value = fittingAction.OriginalClientId });

        ExecuteImportProcedure("usp_PbImportFittingAction", parameters);
    }

    /// <summary>
    /// Depends on the encryption service that Initialize creates.
    /// </summary>
    protected virtual byte[] EncryptDataForStorage(string dataToEncrypt)
    {
        return _encryptionService.EncryptForStorage(dataToEncrypt);
    }

    /// <summary>
    /// Returns the source id unchanged. LocalImport overrides this so every record is stamped with
    /// the importing user instead.
    /// </summary>
    protected virtual Guid GetUserIdForTargetDb(Guid sourceUserId)
    {
        return sourceUserId;
    }

    /// <summary>
    /// Raise the ImportProgress event.
    /// </summary>
    /// <param name="e">The ImportProgressEventArgs.</param>
    protected virtual void OnImportProgress(ImportProgressEventArgs e)
    {
        // Copying the delegate to a local first means an unsubscribe on another thread between the
        // null check and the call cannot make the call hit null.
        var handler = ImportProgress;
        if (handler != null)
            handler(this, e);
    }

    protected virtual void OptimizeDatabase()
    {
        BasicLogManager.GetLogger(typeof(ImportEngine)).Debug(string.Format(CultureInfo.InvariantCulture, "PB ImportEngine.OptimizeDatabase(): ConnectionString = {0}",
                                                                            PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString)))
            ;

        var stopwatch = new System.Diagnostics.Stopwatch();

        // Uses the single-argument constructor, so TotalItems and ItemCount are both -1 for this
        // event.
        OnImportProgress(new ImportProgressEventArgs(ImportEvent.OptimizingDatabase));

        var builder = new DbConnectionStringBuilder();
        builder.ConnectionString = ConnectionString;
        // The database name is read from the Database key of the import connection string. That
        // name is then placed into the configured base connection string together with the
        // instance name, the admin account name and the admin password, decrypted with the
        // embedded key. As a result, optimization runs under the admin account rather than the
        // import connection's credentials.
        var databaseName         = builder["Database"] as string;

        using (var connection = new SqlConnection(
                                                  string.Format(CultureInfo.InvariantCulture,
                                                                PatientBaseConfigServiceClient.BaseConnectionString,
                                                                PatientBaseConfigServiceClient.SqlServerInstanceName,
                                                                databaseName,
                                                                PatientBaseConfigServiceClient.AdminAccountUsername,
                                                                PatientBaseSecurityServiceClient.DecryptFromBase64String(PatientBaseConfigServiceClient.AdminAccountPassword,
                                                                 Convert.FromBase64String(Properties.Resources.EncryptionKey)))))
        {
            try
            {
                BasicLogManager.GetLogger(typeof(ImportEngine)).Debug("PB Begin execution of usp_OptimizeDatabase");

                stopwatch.Start();

                var command = new SqlCommand("EXEC usp_OptimizeDatabase", connection);
                connection.Open();
                // Overrides SqlCommand's default 30-second timeout, since the optimization
                // procedure can run for a long time.
                command.CommandTimeout = 1800; // 30 minutes
                command.ExecuteNonQuery();

                stopwatch.Stop();

                BasicLogManager.GetLogger(typeof(ImportEngine))
                               .Debug(string.Format(CultureInfo.InvariantCulture, "PB Completed execution of usp_OptimizeDatabase: elapsed time = {0}ms", stopwatch.ElapsedMilliseconds))
                    ;
            }
            catch (Exception ex)
            {
                // The stopwatch starts before the connection opens, so a failure in Open or in the
                // procedure logs the elapsed time. The else branch covers only failures before
                // Start. In both branches the exception is rethrown to the caller, such as
                // RunImport.
                if (stopwatch.IsRunning)
                {
                    stopwatch.Stop();
                    BasicLogManager.GetLogger(typeof(ImportEngine))
                                   .Error(
                                       string.Format(CultureInfo.InvariantCulture, "PB ImportEngine.OptimizeDatabase(): ConnectionString = {0}, Message = {1}, Elapsed Time = {2}",
                                                     PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), ex.Message, stopwatch.ElapsedMilliseconds))
                        ;
                }
                else
                {
                    BasicLogManager.GetLogger(typeof(ImportEngine))
                                   .Error(string.Format(CultureInfo.InvariantCulture, "PB ImportEngine.OptimizeDatabase(): ConnectionString = {0}, Message = {1}",
                                                        PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), ex.Message))
                        ;
                }
                throw;
            }
        }
    }

    Guid GetId(string sourceId)
    {
        // A source id that parses as a Guid keeps its value, so re-importing the same source
        // reuses that id. Any other string, including null, gets a new random Guid on each call.
        return Guid.TryParse(sourceId, out var result) ? result : Guid.NewGuid();
    }

    void InitializeEncryptionService()
    {
        var encryptionInfo = LoadEncryptionInfo();
        _encryptionService = new DataEncryptionService(encryptionInfo);
    }

    /// <summary>
    /// SqlDataAdapter.Fill opens and closes the connection itself. Only a result of exactly one
    /// table is read, taking EncryptionKey and CompanyId from its first row; with any other table
    /// count, null is returned. Any failure, such as an empty table or a CompanyId that is not a
    /// Guid, is wrapped in a generic Exception with the cause as the inner exception.
    /// </summary>
    IEncryptionInfo LoadEncryptionInfo()
    {
        IEncryptionInfo info = null;

        using (var con = new SqlConnection(ConnectionString))
        {
            var cmd = new SqlCommand { Connection = con, CommandText = "usp_LoadCompanyData", CommandType = CommandType.StoredProcedure };

            try
            {
                var dataSet = new DataSet();

                using (var da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dataSet);
                }

                if (dataSet.Tables.Count == 1)
                {
                    info = new EncryptionInfo
                           { EncryptionKey = dataSet.Tables[0].Rows[0]["EncryptionKey"].ToString(),
                             Id            = new Guid(dataSet.Tables[0].Rows[0]["CompanyId"].ToString()) };
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Initialization failed. Could not load data encryption info from the database. See inner exception for more details.", ex);
            }
        }

        return info;
    }
}
