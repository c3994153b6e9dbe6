namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// The volume control tables; the numbers are the table set the device stores.
    /// </summary>
    public enum VolumeControlGainTaperType
    {
        Linear = 0,
        Log = 1,
        TypeUK = 2,
    }
}
