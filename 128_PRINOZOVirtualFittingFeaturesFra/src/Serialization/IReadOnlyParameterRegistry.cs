using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    public interface IReadOnlyParameterRegistry
    {
        IReadOnlyCollection<ParameterIdentifier> RegisteredParameters { get; }

        /// <summary>Whether the parameter was registered as one that is not written to the hearing aid.</summary>
        bool GetIsParameterRegisteredAsReadOnly(ParameterIdentifier parameterIdentifier);
    }
}
