namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths
{
    /// <summary>
    /// How urgently a firmware update path should be applied.
    /// </summary>
    public enum UpdateUrgency
    {
        Optional,
        Critical,
        Required
    }
}
