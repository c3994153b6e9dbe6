/*
 * Reads clients and their fitting actions from a ProHear32 database over ODBC and turns them into
 * import records. FetchData fills ClientList with the ids of customers that have a last name;
 * GetClientData builds a client from one such id, and GetActionsForClient takes that client and
 * returns its actions. Every query goes through GetData, which opens a new connection per call, so
 * calls share no connection state. The static row helpers turn DBNull into null, 0 or a default
 * date, and the nested PhoneNumbers and Address classes map phone and address rows onto client
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public class ProHear32DataProvider : IDataProvider
    {
        #region SQL Queries

        /// <summary>
        /// Lists every customer whose status id is not 1002, returning only the id and last name
        /// that FetchData reads.
        /// </summary>
        private const string CustomerListQuery = @"select customer_id, Cu_lname from customer where cust_status_id <> 1002";
        /// <summary>
        /// The ? marks are positional ODBC parameters that GetData binds in order, so this query
        /// and the three after it each take the customer id as their single argument.
        /// </summary>
        private const string CustomerQuery = @"select customer_id, Cu_Fname, Cu_lname, Cu_Middle, Cu_sex_cd, Cu_brth_dat, Cu_ssn, Cu_Add_Date, cu_cmt_txt from customer where customer_id = ?";
        /// <summary>
        /// Reads only address rows of type 1000; Address uses the result only when exactly one such
        /// row comes back.
        /// </summary>
        private const string AddressQuery = @"select a.ad_street1, a.ad_street2, a.ad_city, a.ad_state, a.ad_zipcode, a.ad_country from address a join customer_address ca on ca.address_id = a.address_id where ca.customer_id = ? and ca.address_type_id = 1000";
        /// <summary>
        /// Joins each of the customer's phones to its type id and description, which PhoneNumbers
        /// uses to sort rows into home, work and mobile.
        /// </summary>
        private const string PhoneQuery = @"select p.ph_number, ct.customer_phone_type_id, ct.cpt_description from phone p join customer_phone cp on cp.phone_id = p.phone_id join customer_phone_type ct on ct.customer_phone_type_id = cp.customer_phone_type_id where cp.customer_id = ?";
        /// <summary>
        /// Reaches actions through their session's customer and limits them to a fixed set of
        /// module ids and data type codes, so rows outside those lists are never imported.
        /// </summary>
        private const string ActionQuery = @"select a.action_id, ns.customer_id, a.moduleid, a.datatypecode, a.datafmtcodestd, a.datafmtcodeext, a.description, a.actiongroup, a.lastmodifieddate, a.publicdata, a.privatedata from action a join noahsession ns on ns.noahsession_id = a.noahsession_id where ns.customer_id = ? and a.moduleid in (0, 589836, 10747908, 589934, 2752555, 2752562, 10747905, 10747911, 2949184) and a.datatypecode in (1, 129, 130, 131, 132)";

        #endregion SQL Queries

        /// <summary>
        /// Raised through OnImportProgress; this class raises it once, with FetchDataList, at the
        /// start of FetchData.
        /// </summary>
        public event EventHandler<ImportProgressEventArgs> ImportProgress;

        public ProHear32DataProvider()
        {
            DatabaseType = DatabaseType.Local;
        }

        public string ConnectionString { get; set; }

        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// Stays null until FetchData meets its first row; the entries are customer ids as trimmed
        /// strings.
        /// </summary>
        public List<object> ClientList { get; set; }

        public void FetchData()
        {
            // Progress is reported before the list query runs, so listeners see this step even if
            // the query then throws.
            OnImportProgress(new ImportProgressEventArgs(ImportEvent.FetchDataList));

            // List of clients
            DataTable clientList = GetData(CustomerListQuery);
            foreach (DataRow row in clientList.Rows)
            {
                // The list is created lazily, so a query with no rows leaves ClientList null. A
                // second FetchData call appends to the existing list and repeats the ids.
                if (ClientList == null)
                {
                    ClientList = new List<object>();
                }

                var sourceId = GetStringValue(row, "customer_id");
                // some clients have no last name, so skipping them for now
                var lastName = GetStringValue(row, "Cu_lname");
                // GetStringValue trims, so a last name that is null, empty or only spaces leaves
                // the customer out.
                if (!string.IsNullOrEmpty(lastName)) 
                {
                    this.ClientList.Add(sourceId);
                }
            }
        }

        /// <summary>
        /// Returns null unless the customer query yields exactly one row. Otherwise it fills a
        /// client from that row, then runs the phone and address queries, each on its own
        /// connection.
        /// </summary>
        public IPbClient GetClientData(object clientId)
        {
            IPbClient client = null;

            // Client Information
            DataTable customerData = GetData(CustomerQuery, clientId);
            if (customerData != null && customerData.Rows.Count == 1)
            {
                // Assume one client
                var row = customerData.Rows[0];

                client = new PbClient();
                ((IPbDataItem)client).SourceId = clientId.ToString();
                // The column names here are lower case while the query uses Cu_Fname and the like;
                // DataRow lookup falls back to a case-insensitive match, so both forms resolve.
                client.FirstName = GetStringValue(row, "cu_fname");
                client.LastName = GetStringValue(row, "cu_lname");
                client.MiddleName = GetStringValue(row, "cu_middle");
                client.Gender = GetGender(row);
                // Sets BirthDate and BirthdateWasNull together, as described at GetBirthdate.
                GetBirthdate(row, client);

                // Phone Numbers
                DataTable phoneNumberData = GetData(PhoneQuery, clientId.ToString());
                // A phone type with no matching row leaves its field null.
                var phoneNumbers = new PhoneNumbers(phoneNumberData);
                client.HomePhone = phoneNumbers.HomePhone;
                client.WorkPhone = phoneNumbers.WorkPhone;
                client.MobilePhone = phoneNumbers.MobilePhone;

                // Address
                DataTable addressData = GetData(AddressQuery, clientId.ToString());
                // When the customer has no type-1000 address, or has more than one, every address
                // field stays null.
                var address = new Address(addressData);
                client.AddressLine1 = address.AddressLine1;
                client.AddressLine2 = address.AddressLine2;
                client.City = address.City;
                client.State = address.State;
                client.PostalCode = address.PostalCode;
                client.Country = address.Country;

                // Additional Fields
                client.Comments = GetStringValue(row, "cu_cmt_txt");
                // The add date serves as the last-modified date; when the add date is missing, the
                // current UTC time is used.
                client.LastModifiedDate = GetDateTime(row, "cu_add_date", DateTime.UtcNow);
                client.LastModifiedBy = new LastModifiedBy();
                // These fields have no source column, so every imported client gets the same fixed
                // values.
                client.UnlinkedWasNull = true;
                client.MergedWithParentWasNull = true;
                client.Active = true;
                client.ImportedFromPh = true;
            }

            return client;
        }

        /// <summary>
        /// Returns null, not an empty list, when the client is null or has no matching actions. As
        /// a side effect it sets the client's MostRecentActionDate to the latest action date; that
        /// date stays DateTime.MinValue when no rows come back.
        /// </summary>
        public List<IPbActionData> GetActionsForClient(IPbClient client)
        {
            List<IPbActionData> returnValue = null;
            DateTime mostRecentActionDate = DateTime.MinValue;

            if (client != null)
            {
                // Actions are matched on the SourceId that GetClientData stored, which is the
                // customer id as a string.
                DataTable actionData = GetData(ActionQuery, ((IPbDataItem)client).SourceId);
                foreach (DataRow row in actionData.Rows)
                {
                    if (returnValue == null)
                    {
                        returnValue = new List<IPbActionData>();
                    }

                    IPbActionData action = new PbActionData();
                    ((IPbDataItem)action).SourceId = GetStringValue(row, "action_id");
                    action.SourceClientId = GetStringValue(row, "customer_id");
                    action.Description = GetStringValue(row, "description");

                    // data type code drives up front everything else
                    action.DataTypeCode = (ItemRecordType)(short)Convert.ToInt32(row["datatypecode"], CultureInfo.InvariantCulture);

                    int moduleId = Convert.ToInt32(row["moduleid"], CultureInfo.InvariantCulture);
                    // A Picture action stored with module id 0 is given module id 611670, and
                    // every other action keeps its source module id. For example, a Picture row
                    // with moduleid 0 gets 611670, while one with 589836 keeps 589836.
                    if (action.DataTypeCode == ItemRecordType.Picture)
                    {
                        if (moduleId == 0)
                        {
                            action.ModuleId = 611670;
                        }
                        else
                        {
                            action.ModuleId = moduleId;
                        }
                    }
                    else
                    {
                        action.ModuleId = moduleId;
                    }

                    // GetDateTime already returns UTC, and a missing date falls back to the
                    // current UTC time.
                    DateTime modifiedDate = GetDateTime(row, "lastmodifieddate", DateTime.UtcNow);
                    action.LastModifiedDate = modifiedDate;
                    // GetIntValue returns 0 for DBNull, so a null format code and a stored 0 look
                    // the same here.
                    action.DataTypeFormat = GetIntValue(row, "datafmtcodestd");
                    action.DataTypeFormatExt = GetIntValue(row, "datafmtcodeext");
                    // A missing action group takes the action's own modified date. That value is
                    // already UTC, so ToUniversalTime leaves it unchanged.
                    action.ActionGroup = GetDateTime(row, "actiongroup", modifiedDate.ToUniversalTime());
                    action.LastModifiedBy = new LastModifiedBy();

                    // for the client
                    if (modifiedDate > mostRecentActionDate)
                    {
                        mostRecentActionDate = modifiedDate;
                    }

                    // A DBNull or zero-length blob leaves PublicData unset; any other blob is
                    // stored as Base64.
                    if (row["publicdata"] != DBNull.Value)
                    {
                        var publicData = (byte[]) row["publicdata"];
                        if (publicData.Length > 0)
                        {
                            // I'm pretty sure the Ph1 Noah module doesn't save the blob length
                            // properly for pictures.  ProHear32 includes an extra header record
                            // that we needed to remove or we'd try to read a phantom picture
                            // when PROFIT loads the picture for the "Picture/Video/Lists"
                            // display control
                            if (action.DataTypeCode == ItemRecordType.Picture)
                            {
                                // Drops the first two bytes of a picture blob; for a 10-byte blob,
                                // chopped holds the 8 bytes at source indexes 2 through 9.
                                var chopped = new byte[publicData.Length - 2];
                                for (int i = 0; i < chopped.Length; i++)
                                {
                                    chopped[i] = publicData[i + 2];
                                }
                                action.PublicData = Convert.ToBase64String(chopped);
                            }
                            else
                            {
                                action.PublicData = Convert.ToBase64String(publicData);
                            }
                        }
                    }

                    // private data for the Noah module only
                    if (row["privatedata"] != DBNull.Value)
                    {
                        // Picture actions never get private data; for other types the blob is
                        // Base64-encoded unchanged.
                        if (action.DataTypeCode != ItemRecordType.Picture)
                        {
                            action.PrivateData = Convert.ToBase64String((byte[]) row["privatedata"]);
                        }
                    }

                    returnValue.Add(action);
                }

                client.MostRecentActionDate = mostRecentActionDate;
            }

            return returnValue;
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so an unsubscribe on another
        /// thread between the check and the call cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnImportProgress(ImportProgressEventArgs e)
        {
            EventHandler<ImportProgressEventArgs> handler = ImportProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs one query on a new connection and returns the first result table. Fill opens and
        /// closes the connection itself, and the filled DataTable stays usable after the using
        /// block disposes the connection.
        /// </summary>
        private DataTable GetData(string query, params object[] parameters)
        {
            using (var conn = new OdbcConnection(ConnectionString))
            {
                var set = new DataSet();

                using (var command = new OdbcCommand(query))
                {
                    command.Connection = conn;
                    // Every parameter is named ? because ODBC binds by position, so arguments must
                    // come in the order of the ? marks; a null argument is sent as DBNull.
                    foreach (var value in parameters)
                    {
                        command.Parameters.AddWithValue("?", value ?? DBNull.Value);
                    }

                    var da = new OdbcDataAdapter(command);

                    da.Fill(set);
                }

                return set.Tables[0];
            }
        }

        /// <summary>
        /// For example, " F " is trimmed and lowered to "f" and maps to Female.
        /// </summary>
        private Gender GetGender(DataRow row)
        {
            // Any value other than "m" or "f", including DBNull which gives an empty string, maps
            // to Unknown.
            switch (row["cu_sex_cd"].ToString().Trim().ToLowerInvariant())
            {
                case "m":
                    return Gender.Male;
                case "f":
                    return Gender.Female;
                default:
                    return Gender.Unknown;
            }
        }

        /// <summary>
        /// DBNull becomes an empty string, which fails TryParse, so only the flag is set and
        /// BirthDate keeps its earlier value. Parsing uses the current culture, and unlike the
        /// other dates the result is not converted to UTC.
        /// </summary>
        private void GetBirthdate(DataRow row, IPbClient client)
        {
            DateTime birthdate;
            if (DateTime.TryParse(row["cu_brth_dat"].ToString(), out birthdate))
            {
                client.BirthDate = birthdate;
                client.BirthdateWasNull = false;
            }
            else
            {
                client.BirthdateWasNull = true;
            }
        }

        /// <summary>
        /// Returns null only for DBNull. Any other value is converted to a string and trimmed, so a
        /// blank value comes back as an empty string.
        /// </summary>
        private static string GetStringValue(DataRow row, string columnName)
        {
            if (row[columnName] != DBNull.Value)
            {
                return row[columnName].ToString().Trim();
            }

            return null;
        }

        /// <summary>
        /// Converts the column to DateTime and then to UTC; ToUniversalTime treats a value of
        /// unspecified kind as local time. DBNull returns defaultVal unchanged.
        /// </summary>
        private static DateTime GetDateTime(DataRow row, string columnName, DateTime defaultVal)
        {
            if (row[columnName] != DBNull.Value)
            {
                return Convert.ToDateTime(row[columnName], CultureInfo.InvariantCulture).ToUniversalTime();
            }
            return defaultVal;
        }

        /// <summary>
        /// Returns 0 for DBNull; a non-null value that does not convert to Int32 makes Convert
        /// throw.
        /// </summary>
        private static int GetIntValue(DataRow row, string columnName)
        {
            if (row[columnName] != DBNull.Value)
            {
                return Convert.ToInt32(row[columnName], CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// Sorts a customer's phone rows into home, work and mobile numbers by type id. Rows are
        /// read in table order, so when two rows fill the same slot the later one wins. A null
        /// table leaves all three numbers null.
        /// </summary>
        private class PhoneNumbers
        {
            private readonly DataTable _phoneNumbers;

            public PhoneNumbers(DataTable phoneNumbers)
            {
                _phoneNumbers = phoneNumbers;

                Parse();
            }

            public string HomePhone { get; set; }

            public string WorkPhone { get; set; }

            public string MobilePhone { get; set; }

            private void Parse()
            {
                if (_phoneNumbers == null)
                {
                    return;
                }

                foreach (DataRow row in _phoneNumbers.Rows)
                {
                    var phoneTypeId = Convert.ToInt32(row["customer_phone_type_id"], CultureInfo.InvariantCulture);
                    // Phone Home = 1000
                    // Phone Work = 1001
                    // anything else might be mobile?
                    switch (phoneTypeId)
                    {
                        case 1000:
                            HomePhone = ProHear32DataProvider.GetStringValue(row, "ph_number");
                            break;
                        case 1001:
                            WorkPhone = ProHear32DataProvider.GetStringValue(row, "ph_number");
                            break;
                        default:
                            // Any other type id counts as mobile only when its trimmed description
                            // is "cell" or "mobile" in any case; for example, "Cell" matches and
                            // "Pager" is ignored.
                            var description = ProHear32DataProvider.GetStringValue(row, "cpt_description");
                            if (description != null &&
                                (description.ToLowerInvariant().Equals("cell") ||
                                description.ToLowerInvariant().Equals("mobile")))
                            {
                                MobilePhone = ProHear32DataProvider.GetStringValue(row, "ph_number");
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies address columns from a one-row table; a null table, no rows or several rows leave
        /// every field null.
        /// </summary>
        private class Address
        {
            private DataTable _addressTable;

            public Address(DataTable addressTable)
            {
                _addressTable = addressTable;

                Parse();
            }

            public string AddressLine1 { get; set; }

            public string AddressLine2 { get; set; }

            public string City { get; set; }

            public string State { get; set; }

            public string PostalCode { get; set; }

            public string Country { get; set; }

            private void Parse()
            {
                if (_addressTable == null)
                {
                    return;
                }

                if (_addressTable.Rows.Count != 1)
                {
                    return;
                }

                DataRow row = _addressTable.Rows[0];
                if (row == null)
                {
                    return;
                }

                // Each column is read into value and copied only when it is non-empty, so a blank
                // column leaves its field null.
                string value = string.Empty;

                value = ProHear32DataProvider.GetStringValue(row, "ad_street1");
                if (!string.IsNullOrEmpty(value))
                {
                    AddressLine1 = value;
                }

                value = ProHear32DataProvider.GetStringValue(row, "ad_street2");
                if (!string.IsNullOrEmpty(value))
                {
                    AddressLine2 = value;
                }

                value = ProHear32DataProvider.GetStringValue(row, "ad_city");
                if (!string.IsNullOrEmpty(value))
                {
                    City = value;
                }

                value = ProHear32DataProvider.GetStringValue(row, "ad_state");
                if (!string.IsNullOrEmpty(value))
                {
                    State = value;
                }

                value = ProHear32DataProvider.GetStringValue(row, "ad_zipcode");
                if (!string.IsNullOrEmpty(value))
                {
                    PostalCode = value;
                }

                value = ProHear32DataProvider.GetStringValue(row, "ad_country");
                if (!string.IsNullOrEmpty(value))
                {
                    Country = value;
                }
            }
        }
    }
}
