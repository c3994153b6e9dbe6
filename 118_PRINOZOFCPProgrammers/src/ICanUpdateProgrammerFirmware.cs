using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Implemented by programmers that can check their own firmware and update it.
    /// </summary>
    public interface ICanUpdateProgrammerFirmware
    {
        /// <summary>
        /// Checks to make sure the most up to date firmware is flashed to the programmer.
        /// A pre-commit verification is performed to literally confirm the EEPROM contents
        /// against the requested Persisted Object Store file(s).
        /// </summary>
        Task UpdateFirmwareIfOutOfDateAsync();
    }
}
