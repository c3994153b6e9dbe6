using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysControlLedV1 command handler
    /// </summary>
    public interface ISysControlLedV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Control LEDs
        /// </summary>
        Task<SysErrorCodes> ControlLedAsync(LedFunctions function, uint duration, ushort period, PrimaryLedTypes primaryLed, byte primaryLedDutyCycle, byte primaryLedMaxIntensity, LedPatterns primaryLedPattern, byte alternatePrimaryLedDutyCycle, SecondaryLedTypes secondaryLed, byte secondaryLedDutyCycle, byte secondaryLedMaxIntensity, LedPatterns secondaryLedPattern);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<SysErrorCodes> CreateCommand(LedFunctions function, uint duration, ushort period, PrimaryLedTypes primaryLed, byte primaryLedDutyCycle, byte primaryLedMaxIntensity, LedPatterns primaryLedPattern, byte alternatePrimaryLedDutyCycle, SecondaryLedTypes secondaryLed, byte secondaryLedDutyCycle, byte secondaryLedMaxIntensity, LedPatterns secondaryLedPattern);
    }
}
