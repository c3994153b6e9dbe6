/*
 * Helpers for queries whose first positional parameter is the hearing aid configuration ID: each
 * builds an argument array with the ID first, then any extra arguments in order, and also passes
 * the ID to the base execution call.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	using System.Collections.Generic;

	public abstract class SQLiteHearingAidProductDataProviderBase : MelverexSegmentSQLiteDataProviderBase
	{
		protected ICollection<T> ExecuteHearingAidConfigurationQuery<T>(string query, int hearingAidConfigurationId, params object[] additionalArguments) where T: new()
		{
			var arguments = new List<object>(1 + additionalArguments.Length)
				{
					hearingAidConfigurationId
				};
			// For ID 7 and extras ("a", 2), the array becomes [7, "a", 2].
			arguments.AddRange(additionalArguments);

			return ExecuteQuery<T>(hearingAidConfigurationId, query, arguments.ToArray());
		}

		protected T ExecuteHearingAidConfigurationScalarQuery<T>(string query, int hearingAidConfigurationId, params object[] additionalArguments)
		{
			var arguments = new List<object>(1 + additionalArguments.Length)
				{
					hearingAidConfigurationId
				};
			arguments.AddRange(additionalArguments);

			return ExecuteScalar<T>(hearingAidConfigurationId, query, arguments.ToArray());
		}
	}
}
