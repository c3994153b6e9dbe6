namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;

/// <param name="SourceIndex">Byte at this index in source image is identical to bytes in target image.</param>
/// <param name="SourceBitShift">Shift data from the source image left by this number of bits to correctly align the target data.</param>
/// <param name="Length">Number of identical source bytes to iterate starting at <see cref="SourceIndex"/> and target bytes to iterate starting at <see cref="TargetIndex"/>.</param>
/// <param name="TargetIndex">Align the first of the <see cref="Length"/> target bytes for copying.</param>
public record FirmwareImageIdenticalSequentialBytes(int SourceIndex, int SourceBitShift, int Length, int TargetIndex);
