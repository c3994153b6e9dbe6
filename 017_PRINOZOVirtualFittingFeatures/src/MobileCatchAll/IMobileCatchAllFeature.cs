using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll
{
    /// <summary>
    /// Definition of the mobile catch-all feature: the parameters that the mobile fitting client reads and writes
    /// and that no other feature of the firmware holds.
    /// </summary>
    public interface IMobileCatchAllFeature : IFeature
    {
        /// <summary>
        /// The parameters registered so far, in the order they were added.
        /// </summary>
        IReadOnlyList<ParameterIdentifier> Parameters { get; }
    }
}
