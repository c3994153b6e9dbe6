/*
 * Immutable pair of a source index and a match length.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    internal readonly record struct MatchResult(int SourceIndex, int MatchLength);
}
