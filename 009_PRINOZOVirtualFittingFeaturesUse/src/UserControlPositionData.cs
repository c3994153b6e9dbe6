/*
 * Wraps a string parameter value provider as position data for one user-control key. It also holds
 * the parameter identifier, the position maps and optional extra providers keyed by a context
 * string. The constructor subscribes to the provider's change event and raises it again with this
 * object as sender, so listeners never handle the inner provider. Writes of "0" are stored as
 * "DoNothing", and every other value passes through unchanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation;

/// <summary>
/// This provides the position map and id for the user control.
/// </summary>
/// <seealso cref="PRINOZO.VirtualFitting.Features.UserControls.Implementation.IUserControlPositionData" />
public class UserControlPositionData : IUserControlPositionDataWithAdditionalParameterMapping
{
    private readonly IParameterValueProvider<string> _parameterValueProvider;
    private readonly ParameterIdentifier _parameterIdentifier;

    public UserControlPositionData(UserControlPositionDataKey key, IParameterValueProvider<string> parameterValueProvider, ParameterIdentifier parameterIdentifier)
    {
        Key = key;
        _parameterIdentifier = parameterIdentifier;
        _parameterValueProvider = parameterValueProvider;

        _parameterValueProvider.ParameterValueChanged += _parameterValueProvider_ParameterValueChanged;
    }

    private void _parameterValueProvider_ParameterValueChanged(object sender, ParameterValueChangedEventArgs e)
    {
        // Only the sender is replaced; the same event args object is passed on.
        ParameterValueChanged?.Invoke(this, e);
    }

    /// <inheritdoc/>
    public event EventHandler<ParameterValueChangedEventArgs>? ParameterValueChanged;

    /// <inheritdoc/>
    public UserControlPositionDataKey Key { get; }

    public ParameterIdentifier ParameterIdentifier => _parameterIdentifier;

    public IDictionary<string, IParameterValueProvider<string>>? AdditionalParameterValueProvidersByContext
    {
        get;
        set;
    }

    /// <inheritdoc/>
    public IPositionMap<UserControlFunction> PositionMap { get; set; }

    /// <inheritdoc/>
    public string ParameterValue
    {
        get => _parameterValueProvider.ParameterValue;
        set
        {
            // For "0", an ordinal case-insensitive match is the same as an exact match. A null
            // value throws here, before the provider is touched.
            if (value.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                _parameterValueProvider.ParameterValue = "DoNothing";
                // The early return means the provider receives "DoNothing" in place of "0", and
                // never "0" itself.
                return;
            }

            _parameterValueProvider.ParameterValue = value;
        }
    }

    public IPositionMap<UserControlFunction> AdditionalParametersValuesMapping { get; set; }
}
