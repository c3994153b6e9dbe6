namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation
{
    /// <summary>
    /// The device value of one user control position, as the position data reads and writes it.
    /// </summary>
    public interface IUserControlPositionParameterValueProvider
    {
        string ParameterValue { get; set; }
    }
}
