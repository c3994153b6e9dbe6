using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation;

/// <summary>
/// This provides the position map and id for the user control.
/// </summary>
/// <seealso cref="PRINOZO.VirtualFitting.Features.UserControls.Implementation.IUserControlPositionData" />
public class SsiUserControlPositionData : IUserControlPositionData
{
    private readonly IUserControlPositionParameterValueProvider _parameterValueProvider;

    public SsiUserControlPositionData(UserControlPositionDataKey key, IUserControlPositionParameterValueProvider parameterValueProvider)
    {
        Key = key;
        // No null check is made here. Reading or writing ParameterValue will fail if the provider
        // is null.
        _parameterValueProvider = parameterValueProvider;
    }

    /// <inheritdoc/>
    public UserControlPositionDataKey Key { get; }

    /// <inheritdoc/>
    public IPositionMap<UserControlFunction> PositionMap { get; set; } // Now only used by UCFunction, not hearing aid functions, which are string enumeration based

    /// <inheritdoc/>
    public string ParameterValue { get => _parameterValueProvider.ParameterValue; set => _parameterValueProvider.ParameterValue = value; }
}
