/*
 * Picks a serializer format: GetSerializer returns an ISerializer<T> built for the listed
 * supported types.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Serialization
{
	public interface ISerializationStrategy
	{
		ISerializer<T> GetSerializer<T>(IEnumerable<Type> supportedTypes) where T : class;
	}
}
