namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// What the tinnitus services ask of the feature: enabling the bands and the tinnitus volume control again.
    /// </summary>
    public interface ITinnitusFeatureServiceAccess
    {
        void EnableTinnitusBands();

        void EnableTinnitusVolumeControl(bool isDeserializing);
    }
}
