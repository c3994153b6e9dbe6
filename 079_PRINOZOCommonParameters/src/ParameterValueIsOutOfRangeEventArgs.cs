/*
 * Carries the identifier of a parameter whose value was out of range, and whether this occurred
 * while setting the value.
 */
namespace PRINOZO.Common.Parameters
{
    using System;
    using ComponentFramework.Data;

    public class ParameterValueIsOutOfRangeEventArgs : EventArgs
    {
        public ParameterIdentifier ParameterIdentifier { get; }
        
        public bool IsSetOperation { get; }

        public ParameterValueIsOutOfRangeEventArgs(ParameterIdentifier parameterIdentifier, bool isSetOperation)
        {
            ParameterIdentifier = parameterIdentifier;
            IsSetOperation = isSetOperation;
        }
    }
}
