/*
 * Reports through one read-only flag whether the SSI checksum is supported.
 */
namespace PRINOZO.FCP.Protocols.Commands
{
  public interface ISupportSsiChecksum
  {
    bool IsSsiChecksumSupported { get; }
  }
}
