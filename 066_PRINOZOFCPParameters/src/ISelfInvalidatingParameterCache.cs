using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;

namespace PRINOZO.FCP.Parameters
{
	public interface ISelfInvalidatingParameterCache : IPersistentParameterCache
	{
		/// <summary>
		///   This parameter is stored in every cache. When this value is changed on the hardware,
		///   the whole cache is reset.
		/// </summary>
		ParameterIdentifier ApplicationTimestampParameter { get; }

		/// <summary>
		/// Timestamp parameters are read from the device each time and never served from the cache.
		/// </summary>
		IReadOnlyCollection<ParameterIdentifier> TimestampParameters { get; }

		/// <returns>false if parameter is a timestamp and true otherwise.</returns>
		bool IsCacheable(ParameterIdentifier parameter);

	}
}
