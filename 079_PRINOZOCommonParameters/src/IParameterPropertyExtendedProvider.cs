/*
 * Extends IParameterPropertyProvider with a method that adds parameter identifiers to those the
 * provider covers.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters
{
    public interface IParameterPropertyExtendedProvider : IParameterPropertyProvider
    {
        void AddParameters(IEnumerable<ParameterIdentifier> parameterNames);
    }
}
