/*
 * Extends IContainsParameterName with the simple parameter names an implementer reports as
 * available.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters
{
    public interface IParameterAvailabilityProvider: IContainsParameterName
    {
        IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames { get; }
    }
}
