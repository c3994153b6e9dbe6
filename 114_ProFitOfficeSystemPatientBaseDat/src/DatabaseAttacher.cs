/*
 * Attaches MDF files found in a data folder to the SQL Server instance behind a connection string.
 * Files that are already attached are skipped. For each remaining file it picks a database name
 * not yet in use and grants file permissions to service accounts. The accounts are chosen from the
 * folder name and the default server. It then runs CREATE DATABASE ... FOR ATTACH, with the LDF
 * file when one sits next to the MDF. Last, it relinks two database users to their logins. One
 * open connection serves every file in turn, and the caller gets back only the names attached in
 * this pass.
 */
namespace ProFit.OfficeSystem.PatientBase.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using Microsoft.Data.SqlClient;
    using ProFit.Framework.Components;
    using Zenrovio.PatientBase.Sync.Service.gRPC;

    /// <summary>
    /// Looks for MDF files in the PatientBase_Data folder (per instance) that are not
    /// currently attached to the instance and attaches them.
    /// This is facilitated by the user copying appropriate MDF and LDF files, from another installation
    /// or via the PatientBase/configsync web site to the PatientBase data location.
    /// </summary>
    internal static class DatabaseAttacher
    {
        #region Public Methods
        
        /// <summary>
        /// Uses the data folder reported by PatientBaseConfigServiceClient as the folder to scan.
        /// </summary>
        public static List<string> AttachUnattachedDatabases(string connectionString)
        {
            return AttachUnattachedDatabases(connectionString, PatientBaseConfigServiceClient.PatientBaseDataFilesFolder);
        }
        
        /// <summary>
        /// Returns the names of the databases attached from the folder's MDF files in this pass; an
        /// empty list if the folder is missing or nothing qualifies.
        /// </summary>
        public static List<string> AttachUnattachedDatabases(string connectionString, string localSqlServerDataFolderLocation)
        {
            // Only files newly attached in this pass are added. Files already attached make
            // AttachDatabase return false, so they never appear in the list.
            List<string> databaseNames = new List<string>();

            // When the folder is missing, no connection is opened and the empty list is returned.
            if (Directory.Exists(localSqlServerDataFolderLocation))
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    // This one connection is shared by every lookup, attach and user remap below.
                    // The use statements run for one file change its current database for the
                    // next.
                    conn.Open();

                    // Check existing attached database
                    foreach (var mdfFile in Directory.GetFiles(localSqlServerDataFolderLocation, "*.mdf"))
                    {
                        string dbName;
                        // SqlExceptions from CREATE DATABASE are handled inside AttachDatabase.
                        // Any exception from the user remapping is not caught there, so it leaves
                        // this loop and skips the remaining files.
                        if (AttachDatabase(conn, mdfFile, out dbName))
                            databaseNames.Add(dbName);
                    }
                }
            }

            return databaseNames;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns false with the existing name if the file is already attached; otherwise attaches
        /// it under a free name and remaps the two database users.
        /// </summary>
        private static bool AttachDatabase(SqlConnection conn, string mdfFile, out string dbNameUsed)
        {
            // Null marks that sysdatabases has no entry for this file path. The attach branch
            // below keys off it.
            dbNameUsed = null;
            // Switching to master resets the context that the previous file's "use [db]" statement
            // left on the shared connection.
            var findDbCommand = new SqlCommand("use master; select name from sysdatabases where filename = @fileName", conn);
            findDbCommand.Parameters.AddWithValue("@fileName", mdfFile);
            using (SqlDataReader reader = findDbCommand.ExecuteReader())
            {
                // Only the first matching row is read. A match means the file is already attached
                // under that name.
                if (reader.Read())
                {
                    dbNameUsed = reader.GetString(0);
                }
                reader.Close();
            }

            if (dbNameUsed == null)
            {
                // The name comes from the file name and is made unique against sysdatabases before
                // the attach.
                dbNameUsed = GetAvailableDbName(mdfFile, conn);

                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - Attaching " + mdfFile + " as " + dbNameUsed);

                // Derives the log file path by replacing every ".mdf" in the path. For example,
                // C:\Data\Clinic.mdf becomes C:\Data\Clinic_log.ldf.
                var ldfFile = mdfFile.Replace(".mdf", "_log.ldf");
                if (File.Exists(ldfFile))
                {
                    BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - Found LDF file for attaching: " + ldfFile);

                    // The folder name decides which service account gets file access. "_2019" is
                    // tested before "_2014", so a path containing both takes the 2019 branch.
                    string sqlFolder = Path.GetDirectoryName(ldfFile);

                    if (sqlFolder.Contains("_2019"))
                    {
                        PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.VNext);
                        PatientBaseSqlServer.SetFileUserPermission(ldfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.VNext);
                    }
                    else if (sqlFolder.Contains("_2014"))
                    {
                        PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2014", (int)LocalSqlServerInstanceIds.V85);
                        PatientBaseSqlServer.SetFileUserPermission(ldfFile, "NT Service\\MSSQL$PATIENTBASE_2014", (int)LocalSqlServerInstanceIds.V85);

                        // Recent change: in manual cases where remaining 2019 instance is preferred, give the services of 2014 the access to 2019 database too
                        if (LocalSqlServersMetadata.Instance.DefaultServer.Key == (int)LocalSqlServerInstanceIds.VNext)
                        {
                            PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.V85);
                            PatientBaseSqlServer.SetFileUserPermission(ldfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.V85);
                        }
                    }
                    else
                    {
                        // The account name is built from the machine name. On a machine named PC1
                        // it becomes "SQLServerMSSQLUser$PC1$PATIENTBASE".
                        PatientBaseSqlServer.SetFileUserPermission(mdfFile, "SQLServerMSSQLUser$" + Environment.MachineName + "$PATIENTBASE", (int)LocalSqlServerInstanceIds.V2k5);
                        PatientBaseSqlServer.SetFileUserPermission(ldfFile, "SQLServerMSSQLUser$" + Environment.MachineName + "$PATIENTBASE", (int)LocalSqlServerInstanceIds.V2k5);

                        // Recent change: in manual cases where remaining 2019 instance is preferred, give the services of 2014 the access to 2019 database too
                        if (LocalSqlServersMetadata.Instance.DefaultServer.Key == (int)LocalSqlServerInstanceIds.VNext)
                        {
                            PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.V2k5);
                            PatientBaseSqlServer.SetFileUserPermission(ldfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.V2k5);
                        }
                        else if (LocalSqlServersMetadata.Instance.DefaultServer.Key == (int)LocalSqlServerInstanceIds.V85)
                        {
                            PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2014", (int)LocalSqlServerInstanceIds.V2k5);
                            PatientBaseSqlServer.SetFileUserPermission(ldfFile, "NT Service\\MSSQL$PATIENTBASE_2014", (int)LocalSqlServerInstanceIds.V2k5);
                        }
                    }

                    var sqlCommand = "CREATE DATABASE [{0}] ON (FILENAME =N'{1}') LOG ON (FILENAME=N'{2}') FOR ATTACH";

                    // Inside brackets the name has each ']' doubled, so a]b becomes [a]]b]. Inside
                    // N'' literals the paths have each single quote doubled. Formatting uses the
                    // invariant culture.
                    var createDbCommand = new SqlCommand(string.Format(CultureInfo.InvariantCulture, sqlCommand, dbNameUsed.Replace("]", "]]"), mdfFile.Replace("'", "''"), ldfFile.Replace("'", "''")), conn);
                    try
                    {
                        // The assumption is that the 2 files are of the same database and that correct MDF and LDF is provided
                        createDbCommand.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // A failed attach is logged at Info level and returns false before the
                        // user remapping. The file stays unattached, so a later pass tries it
                        // again.
                        BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - Error when trying to attach '" + mdfFile + "'.  Exception = " + ex.ToString());
                        return false;
                    }
                }
                else
                {
                    // This is the MDF-only path. It makes the same account choices as above, but
                    // grants access to the MDF alone.
                    BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - No LDF file found for attaching.");

                    string sqlFolder = Path.GetDirectoryName(mdfFile);

                    if (sqlFolder.Contains("_2019"))
                    {
                        PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.VNext);
                    }
                    else if (sqlFolder.Contains("_2014"))
                    {
                        PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2014", (int)LocalSqlServerInstanceIds.V85);

                        // Recent change: in manual cases where remaining 2019 instance is preferred, give the services of 2014 the access to 2019 database too
                        if (LocalSqlServersMetadata.Instance.DefaultServer.Key == (int)LocalSqlServerInstanceIds.VNext)
                        {
                            PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.V85);
                        }
                    }
                    else
                    {
                        PatientBaseSqlServer.SetFileUserPermission(mdfFile, "SQLServerMSSQLUser$" + Environment.MachineName + "$PATIENTBASE", (int)LocalSqlServerInstanceIds.V2k5);

                        // Recent change: in manual cases where remaining 2019 instance is preferred, give the services of 2014 the access to 2019 database too
                        if (LocalSqlServersMetadata.Instance.DefaultServer.Key == (int)LocalSqlServerInstanceIds.VNext)
                        {
                            PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2019", (int)LocalSqlServerInstanceIds.V2k5);
                        }
                        else if (LocalSqlServersMetadata.Instance.DefaultServer.Key == (int)LocalSqlServerInstanceIds.V85)
                        {
                            PatientBaseSqlServer.SetFileUserPermission(mdfFile, "NT Service\\MSSQL$PATIENTBASE_2014", (int)LocalSqlServerInstanceIds.V2k5);
                        }
                    }

                    var sqlCommand = "CREATE DATABASE [{0}] ON (FILENAME =N'{1}') FOR ATTACH";

                    var createDbCommand = new SqlCommand(string.Format(CultureInfo.InvariantCulture, sqlCommand, dbNameUsed.Replace("]", "]]"), mdfFile.Replace("'", "''")), conn);
                    try
                    {
                        createDbCommand.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // An error whose number equals AttachOperationFailedErrorNoLDF is not
                        // treated as fatal. Control falls through to the user remapping and the
                        // method returns true. Any other SQL error is logged and returns false.
                        if (ex.Number != (int)PatientBaseErrorCode.AttachOperationFailedErrorNoLDF)
                        {
                            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - Error when trying to attach '" + mdfFile + "'.  Try providing the LDF file and start PatientBase again.  Exception = " + ex.ToString());
                            return false;
                        }
                    }
                }

                // The statements run in this order on one connection. "use" must come first, so
                // that both ALTER USER statements act inside the newly attached database. ALTER
                // USER WITH LOGIN ties each database user to the server login of the same name.
                string[] checkUsersCommandTexts = {
                    "use ["+dbNameUsed.Replace("]", "]]")+ "]",
                    "ALTER USER PatientBaseUser WITH LOGIN = PatientBaseUser, DEFAULT_SCHEMA=[dbo]",
                    "ALTER USER PatientBaseSyncUser WITH LOGIN = PatientBaseSyncUser, DEFAULT_SCHEMA=[dbo]"
                };

                // One command object is reused, with only its CommandText swapped on each pass. A
                // failing statement throws out of this method.
                var checkUsersCommand = new SqlCommand("", conn);
                foreach (var checkUsersCommandText in checkUsersCommandTexts)
                {
                    checkUsersCommand.CommandText = checkUsersCommandText;
                    checkUsersCommand.ExecuteNonQuery();
                }

                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - Attaching " + mdfFile + " successful.");
                return true;
            }

            // Reached only when the file was already attached. dbNameUsed then holds the existing
            // name, but false keeps it out of the caller's list.
            return false;
        }

        /// <summary>
        /// Starts from the file name without its extension and probes sysdatabases for Name, then
        /// Name_1, Name_2 and so on. It returns the first name with no row. If Clinic and Clinic_1
        /// exist, the result is Clinic_2. The loop has no upper bound and ends only when a free
        /// name is found.
        /// </summary>
        private static string GetAvailableDbName(string mdfFile, SqlConnection conn)
        {
            string dbName = Path.GetFileNameWithoutExtension(mdfFile);
            string postFix = "";
            int postFixNum = 0;
            while (true)
            {
                var findNameCommand = new SqlCommand("select name from sysdatabases where name = @name", conn);
                findNameCommand.Parameters.AddWithValue("@name", dbName + postFix);
                using (SqlDataReader reader = findNameCommand.ExecuteReader())
                {
                    // No matching row means the candidate name is free, so the suffix is appended
                    // and the loop exits.
                    if (!reader.Read())
                    {
                        dbName = dbName + postFix;
                        reader.Close();
                        break;
                    }
                    else
                    {
                        postFixNum++;
                        postFix = "_" + postFixNum.ToString();
                    }
                    reader.Close();
                }
            }
            return dbName;
        }

        #endregion Private Methods
    }
}
