/*
 * Contract for creating self-invalidating parameter caches from a delegate that maps parameter
 * identifiers to timestamp values.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Parameters
{
	public interface IPersistentParameterCacheFactory
	{
		ISelfInvalidatingParameterCache Create(Func<IEnumerable<ParameterIdentifier>, DigitalInstrumentValues> timestampReadingDelegate);
	}
}
