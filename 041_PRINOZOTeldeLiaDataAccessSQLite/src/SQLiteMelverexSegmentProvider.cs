/*
 * Returns the release program name for a hearing aid configuration id. It reads the name from the
 * master SQLite database through a single-value query and keeps each looked-up result in a
 * thread-safe, per-instance cache, so later calls for the same id skip the database. A null or
 * empty name ends in InvalidDataException.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using System;
using System.Collections.Concurrent;
using System.IO; 

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public class SQLiteMelverexSegmentProvider : SQLiteDataProviderBase, IMelverexSegmentProvider
	{
		[NeedsDependency]
		readonly IMelverexMasterSQLiteConnectionProvider _connectionProvider;
		protected override ISQLiteConnectionProvider ConnectionProvider => _connectionProvider;

		private ConcurrentDictionary<int,string> _cache = new ConcurrentDictionary<int, string>();

		public string GetProgram(int hearingAidConfigurationId)
		{
			var program = string.Empty;

			if (_cache.ContainsKey(hearingAidConfigurationId))
			{
				program = _cache[hearingAidConfigurationId];
			}
			else
			{
				program = ExecuteScalar<string>(@"
				SELECT P.NAME AS ReleaseProgramName
				FROM   HEARING_AID_CONFIGURATION HAC
					INNER JOIN PROGRAM P ON HAC.RELEASE_PROGRAM_ID = P.ID
				WHERE  AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
			", hearingAidConfigurationId);
				_cache.TryAdd(hearingAidConfigurationId, program);
			}
			// Checked after both branches, so an empty result, whether freshly queried or already
			// cached, raises the error on every call.
			if (string.IsNullOrEmpty(program))
			{
				throw new InvalidDataException(FormattableString.Invariant($"Cannot find record for hearingAidConfigurationId: {hearingAidConfigurationId}"));
			}
			return program;
		}
	}
}
