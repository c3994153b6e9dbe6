namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    /// <summary>
    /// Lets the script size be checked before the script is made.
    /// </summary>
    public interface IHasEstimatedTargetScriptSize
    {
        /// <summary>
        /// The estimated size of the script after the target firmware (and sources parameter set style) is applied.
        /// </summary>
        int EstimatedTargetScriptSizeInBytes { get; }
    }
}
