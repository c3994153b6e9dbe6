using Microsoft.Data.SqlClient;
using ProFit.Framework.Components;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data
{
    public abstract class PatientBaseDataAccessBase : IPatientBaseDataAccess
    {
        private readonly int _databaseCommandTimeout;

        /// <summary>
        /// Gets the connection string to use to open a SQL connection
        /// </summary>
        public string ConnectionString { get; protected set; }

        protected PatientBaseDataAccessBase()
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug("PB PatientBaseDataAccessBase : c-tor");
            // The timeout is read once here, so a change to the setting only affects instances
            // created later.
            _databaseCommandTimeout = PatientBaseConfigServiceClient.DatabaseCommandTimeout;
        }

        public object GetDatabaseSetting(string settingName)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.GetDatabaseSetting() - settingName = {0}", settingName));

            // The name is sent as VarChar, a non-Unicode type, so characters outside the database
            // code page may not survive.
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                new SqlParameter { ParameterName = "settingName", SqlDbType = SqlDbType.VarChar, Value = settingName }
            };

            // A database NULL comes back as null, not DBNull.Value.
            return ExecuteScalar("usp_GetDatabaseSetting", parameters);
        }

        /// <summary>
        /// Central method to execute all SQL querying calls, reducing code & placing exception & logging calls in one place
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure to execute</param>
        /// <param name="parameters">The parameters to be passed, to that store procedure</param>
        /// <param name="queryResults">The DataSet to store the returned rows in</param>
        protected void ExecuteStoredProcedure(string procedureName, List<SqlParameter> parameters, DataSet queryResults)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteStoredProcedure() - procedureName = {0}", procedureName));

            //Start timer
            Stopwatch sw = new Stopwatch();
            try
            {
                using (SqlConnection dbConnection = new SqlConnection(ConnectionString))
                {
                    // Set up command object
                    SqlCommand dbCommand = new SqlCommand
                    {
                        Connection = dbConnection, 
                        CommandText = procedureName, 
                        CommandType = CommandType.StoredProcedure, 
                        CommandTimeout = _databaseCommandTimeout
                    };
                    // A null parameter list runs the procedure with no parameters.
                    if (parameters != null)
                    {
                        dbCommand.Parameters.AddRange(parameters.ToArray());
                    }

                    // Set up data adapter and execute database query
                    using (SqlDataAdapter dbAdapter = new SqlDataAdapter(dbCommand))
                    {
                        BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Debug(string.Format(CultureInfo.InvariantCulture, "PB Begin execution of {0}", procedureName));

                        sw.Start();

                        // Fill opens and closes the connection itself when it finds it closed.
                        // Rows land in the caller's DataSet, which must not be null.
                        dbAdapter.Fill(queryResults);
                        sw.Stop();

                        BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB Completed execution of {0}: elapsed time = {1}ms", procedureName, sw.ElapsedMilliseconds));
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // Stop the timer
                if (sw.IsRunning)
                {
                    sw.Stop();
                    // The password is stripped before logging so that credentials in the
                    // connection string do not reach the log.
                    BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteStoredProcedure(): ConnectionString = {0}, Message = {1}, Elapsed Time = {2}", PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), sqlException.Message, sw.ElapsedMilliseconds));
                }
                else
                {
                    BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteStoredProcedure(): ConnectionString = {0}, Message = {1}", PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), sqlException.Message));
                }

                // Only error numbers above 65000 are turned into data exceptions. Lower numbers,
                // including SQL Server's own errors, fall through and are rethrown unchanged.
                if (sqlException.Number > 65000)
                {
                    // core DB exception
                    if (sqlException.Number == 65012)
                    {
                        // pass to session timeout handler by specific exception
                        throw new PatientBaseSessionTimeoutException(sqlException.Number, sqlException.Message, sqlException);
                    }

                    throw new PatientBaseDataException(sqlException.Number, sqlException.Message, sqlException);
                }

                // A bare throw keeps the original SqlException and its stack trace for errors at
                // or below 65000.
                throw;
            }
        }

        /// <summary>
        /// Takes in a stored procedure name and its parameters and executes it
        /// Returns the scalar value that the stored procedure may return
        /// NOTE:  If multiple rows are returned, the first column of the first row is the one to be returned
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure to execute</param>
        /// <param name="parameters">The parameters to be passed, in name -> value pairs, to that store procedure</param>
        /// <returns>The scalar value returned by the stored procedure, if there is one... otherwise null</returns>
        protected object ExecuteScalar(string procedureName, List<SqlParameter> parameters = null)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteScalar() - procedureName = {0}", procedureName));

            //Start timer
            Stopwatch sw = new Stopwatch();
            object returnValue;

            // The SqlException handling below is the same as in ExecuteStoredProcedure: numbers
            // above 65000 are wrapped, 65012 becomes the session-timeout subtype, and the rest are
            // rethrown.
            using (SqlConnection dbconn = new SqlConnection(ConnectionString))
            {
                // Set up commend object
                SqlCommand dbComm = new SqlCommand
                {
                    Connection = dbconn, 
                    CommandText = procedureName, 
                    CommandType = CommandType.StoredProcedure,
                    CommandTimeout = _databaseCommandTimeout
                };
                if (parameters != null)
                {
                    dbComm.Parameters.AddRange(parameters.ToArray());
                }

                try
                {
                    BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Debug(string.Format(CultureInfo.InvariantCulture, "PB Begin execution of {0}", procedureName));

                    // Execute stored procedure
                    sw.Start();
                    // Open is inside the timed try, so a failed connect is caught with the timer
                    // running and its elapsed time is logged.
                    dbconn.Open();
                    // ExecuteScalar gives the first column of the first row. It is null when there
                    // are no rows and DBNull.Value when that cell is NULL.
                    returnValue = dbComm.ExecuteScalar();
                    sw.Stop();

                    BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB Completed execution of {0}: elapsed time = {1}ms", procedureName, sw.ElapsedMilliseconds));
                }
                catch (SqlException sqlException)
                {
                    // Stop timer
                    if (sw.IsRunning)
                    {
                        sw.Stop();
                        BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteScalar(): ConnectionString = {0}, Message = {1}, Elapsed Time = {2}", PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), sqlException.Message, sw.ElapsedMilliseconds));
                    }
                    else
                    {
                        BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteScalar(): ConnectionString = {0}, Message = {1}", PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), sqlException.Message));
                    }

                    if (sqlException.Number > 65000)
                    {
                        // core DB exception
                        if (sqlException.Number == 65012)
                        {
                            // pass to session timeout handler by specific exception
                            throw new PatientBaseSessionTimeoutException(sqlException.Number, sqlException.Message, sqlException);
                        }

                        throw new PatientBaseDataException(sqlException.Number, sqlException.Message, sqlException);
                    }

                    throw;
                }
                finally
                {
                    // Close connection
                    if (dbconn.State == ConnectionState.Open)
                    {
                        dbconn.Close();
                    }
                }
            }

            // Check for null return
            if (returnValue != DBNull.Value) return returnValue;
            return null;
        }

        /// <summary>
        /// Takes in a stored procedure name and its parameters and executes it
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure to execute</param>
        /// <param name="parameters">The parameters to be passed, in name -> value pairs, to that store procedure</param>
        protected void ExecuteNonQuery(string procedureName, List<SqlParameter> parameters = null)
        {
            BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteNonQuery() - procedureName = {0}", procedureName));

            //Start timer
            Stopwatch sw = new Stopwatch();

            using (SqlConnection dbconn = new SqlConnection(ConnectionString))
            {
                // Set up command object
                SqlCommand dbComm = new SqlCommand
                {
                    Connection = dbconn, 
                    CommandText = procedureName, 
                    CommandType = CommandType.StoredProcedure,
                    CommandTimeout = _databaseCommandTimeout
                };
                if (parameters != null)
                {
                    dbComm.Parameters.AddRange(parameters.ToArray());
                }

                try
                {
                    BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Debug(string.Format(CultureInfo.InvariantCulture, "PB Begin execution of {0}", procedureName));

                    // Execute stored procedure
                    sw.Start();
                    dbconn.Open();
                    // The affected-row count is discarded, so a procedure that changes nothing
                    // still counts as success.
                    dbComm.ExecuteNonQuery();
                    sw.Stop();

                    BasicLogManager.GetLogger(typeof(SqlPatientBaseDataProvider)).Debug(string.Format(CultureInfo.InvariantCulture, "PB Completed execution of {0}: elapsed time = {1}ms", procedureName, sw.ElapsedMilliseconds));
                }
                catch (SqlException sqlException)
                {
                    // Stop timer
                    if (sw.IsRunning)
                    {
                        sw.Stop();
                        BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteNonQuery(): ConnectionString = {0}, Message = {1}, Elapsed Time = {2}", PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), sqlException.Message, sw.ElapsedMilliseconds));
                    }
                    else
                    {
                        BasicLogManager.GetLogger(typeof(PatientBaseDataAccessBase)).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBaseDataAccessBase.ExecuteNonQuery(): ConnectionString = {0}, Message = {1}", PatientBaseConfigServiceClient.StripPasswordFromConnectionString(ConnectionString), sqlException.Message));
                    }

                    if (sqlException.Number > 65000)
                    {
                        // core DB exception
                        if (sqlException.Number == 65012)
                        {
                            // pass to session timeout handler by specific exception
                            throw new PatientBaseSessionTimeoutException(sqlException.Number, sqlException.Message, sqlException);
                        }

                        throw new PatientBaseDataException(sqlException.Number, sqlException.Message, sqlException);
                    }

                    throw;
                }
                finally
                {
                    // Close connection
                    if (dbconn.State == ConnectionState.Open)
                    {
                        dbconn.Close();
                    }
                }
            }
        }
    }
}
