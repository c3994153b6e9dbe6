/*
 * Mirrors one user-control position value across several integer parameters. The constructor
 * creates a read-write provider for each identifier. The getter reports only the first provider's
 * value, as an invariant-culture string. The setter parses the string and writes the same integer
 * to every provider.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation;

public class SsiUserControlPositionParameterValueProvider : IUserControlPositionParameterValueProvider
{
    private readonly List<IParameterValueProvider<int>> _userControlPositionPvps;

    public SsiUserControlPositionParameterValueProvider(IParameterValueProviderFactory parameterValueProviderFactory, List<ParameterIdentifier> parameterIdentifiers)
    {
        parameterIdentifiers.ThrowIfNull(nameof(parameterIdentifiers));
        // Requiring at least one identifier keeps First() in the getter from throwing on an empty
        // list.
        parameterIdentifiers.Count.ThrowIfLessThan("parameterIdentifiers.Count", 1);

        parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

        _userControlPositionPvps = [];
        foreach (var parameterIdentifier in parameterIdentifiers)
        {
            _userControlPositionPvps.Add(parameterValueProviderFactory.CreateParameterValueProvider<int>(parameterIdentifier, ParameterPermission.ReadWrite, false));
        }
    }

    /// <inheritdoc/>
    public string ParameterValue
    {
        get => _userControlPositionPvps.First().ParameterValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        set
        {
            foreach (var provider in _userControlPositionPvps)
            {
                // Parsing with the invariant culture matches the getter's formatting, so "5"
                // round-trips. A non-integer string throws on the first pass, before any provider
                // is written.
                provider.ParameterValue = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

    }
}
