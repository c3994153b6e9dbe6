namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// Whether the modelled output is held below the system's saturation level.
    /// </summary>
    public interface IModelInputLimitToSystemSaturation
    {
        bool PreventSaturation { get; set; }
    }
}
