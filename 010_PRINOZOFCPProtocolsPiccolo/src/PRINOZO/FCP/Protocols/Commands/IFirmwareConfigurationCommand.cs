/*
 * Reads the firmware configuration version, in both a blocking form and a task-based form.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IFirmwareConfigurationCommand
  {
    /// <summary>
    /// Both forms take the same optional forceRead flag, which defaults to false.
    /// </summary>
    FirmwareConfigurationVersion GetFirmwareConfigurationVersion(bool forceRead = false);

    Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(bool forceRead = false);
  }
}
