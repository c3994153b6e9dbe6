/*
 * Lists the manufacturing options of a hearing aid configuration in two queries. A nested provider
 * on the master database first maps the configuration id to a circuit configuration id. The
 * options database then returns that circuit configuration's options, each joined to its option
 * group. Both connection providers arrive by injection, and an empty result comes back as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public class SQLiteManufacturingOptionsDataProvider : SQLiteDataProviderBase, IManufacturingOptionsDataProvider
	{
		[NeedsDependency]
		private readonly IMelverexManufacturingOptionsSQLiteConnectionProvider _connectionProvider;
		/// <summary>
		/// Routes the base class queries, such as ExecuteQuery, to the manufacturing options
		/// database.
		/// </summary>
		protected override ISQLiteConnectionProvider ConnectionProvider
		{
			get
			{
				return _connectionProvider;
			}
		}

		/// <summary>
		/// Created here, but its connection provider is still filled by injection through this
		/// attribute.
		/// </summary>
		[SubMembersNeedDependencies]
		private readonly SQLiteMasterDataProvider _melverexMasterDataProvider = new SQLiteMasterDataProvider();

		public ICollection<ManufacturingOptionDataResult> GetCircuitOptions(Int32 hearingAidConfigurationId)
		{
			// The id from the master database is the circuit configuration permanent id matched in
			// the query below.
			var circuitConfigurationId = _melverexMasterDataProvider.LookupCircuitConfigurationId(hearingAidConfigurationId);
			var result = this.ExecuteQuery<ManufacturingOptionDataResult>(@"
				SELECT [OPTION].ID AS Id,
						CODE AS Code,
						[OPTION].STRING_TRANSLATION_KEY AS StringKey,
						OPTION_GROUP.ID AS GroupId,
						OPTION_GROUP.STRING_TRANSLATION_KEY AS GroupStringKey
				FROM CIRCUIT_CONFIGURATION_OPTION
					 INNER JOIN [OPTION] ON CIRCUIT_CONFIGURATION_OPTION.OPTION_ID = [OPTION].ID
					 INNER JOIN OPTION_GROUP ON [OPTION].OPTION_GROUP_ID = OPTION_GROUP.ID
				WHERE CIRCUIT_CONFIGURATION_OPTION.CIRCUIT_CONFIGURATION_PERMANENT_ID = ?			
				",
			circuitConfigurationId);

			// Callers must handle null, not an empty collection, when no options exist.
			if (!result.Any())
			{
				return null;
			}

			return result;
		}



		/// <summary>
		/// Private so that its master database access is only used for the id lookup.
		/// </summary>
		private class SQLiteMasterDataProvider : MelverexMasterSQLiteDataProviderBase
		{
			[NeedsDependency]
			private readonly IMelverexMasterSQLiteConnectionProvider _melverexMasterSqLiteConnectionProvider;
			protected override IMelverexMasterSQLiteConnectionProvider MasterConnectionProvider
			{
				get { return _melverexMasterSqLiteConnectionProvider; }
			}

			/// <summary>
			/// Matches on the aid storage configuration id, the same id callers pass to
			/// GetCircuitOptions.
			/// </summary>
			public Int32 LookupCircuitConfigurationId(Int32 hearingAidConfigurationId)
			{
				return ExecuteScalar<Int32>(
@"
				SELECT  CIRCUIT_CONFIGURATION_ID
				FROM   HEARING_AID_CONFIGURATION
				WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				",
				hearingAidConfigurationId);
			}
		}
	}
}
