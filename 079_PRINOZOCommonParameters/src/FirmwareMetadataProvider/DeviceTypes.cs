namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    /// <summary>
    /// Platform ids of development boards, below the ids of the production platforms that
    /// FirmwareConfigurationVersion maps. A board carries no metadata of its own and reads that of
    /// the platform it was built on.
    /// </summary>
    public enum DeviceTypes : byte
    {
        Aurora = 1,
        PRINOZO = 2,
    }
}
