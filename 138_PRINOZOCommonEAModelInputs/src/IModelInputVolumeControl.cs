namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The volume control table in use and its position.
    /// </summary>
    public interface IModelInputVolumeControl : IModelChangeNotifier
    {
        int VolumeControlTableSet { get; }

        int VolumeControlIndex { get; set; }
    }
}
