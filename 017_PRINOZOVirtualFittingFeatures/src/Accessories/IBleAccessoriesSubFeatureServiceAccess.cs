/*
 * Exposes the accessory service-access parameter identifiers as a read-only list.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public interface IBleAccessoriesSubFeatureServiceAccess
    {
        IReadOnlyList<ParameterIdentifier> AccessoryServiceAccessParameterIdentifiers { get; }
    }
}
