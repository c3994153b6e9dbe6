/*
 * Maps integer capability bits reported for DFU scripts onto known DfuGetScriptCapabilities
 * values. A static set of accepted integers is built once from the enum, leaving out 11. Each
 * incoming bit found in that set is kept, and every other bit, including 11, is only logged at
 * debug level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
  internal static class ScriptCapabilities
  {
    /// <summary>
    /// A const is substituted at compile time, so using TargetSoftwareDisabled above its
    /// declaration works here, unlike a static readonly field.
    /// </summary>
    private static readonly HashSet<int> _scriptCapabilityIntegerValues = EnumerableExtensions.ToHashSet(
      Enum.GetValues(typeof(DfuGetScriptCapabilities)).Cast<DfuGetScriptCapabilities>().Select(val => (int)val).Except(new[] { TargetSoftwareDisabled }));
    private const int TargetSoftwareDisabled = 11;

    public static ISet<DfuGetScriptCapabilities> GetScriptCommandsFromCapabilities(IEnumerable<int> scriptCapabilities, ICategorizedLogger logger)
    {
      scriptCapabilities.ThrowIfNull(nameof(scriptCapabilities));
      logger.ThrowIfNull(nameof(logger));

      var scriptCommands = new HashSet<DfuGetScriptCapabilities>();

      foreach (var capabilityBit in scriptCapabilities)
      {
        if (_scriptCapabilityIntegerValues.Contains(capabilityBit))
        {
          scriptCommands.Add((DfuGetScriptCapabilities) capabilityBit);
        }
        else
        {
          logger.Debug(FormattableString.Invariant($"PRINOZO doesn't recognize (or need) DFU script capability bit {capabilityBit}."));
        }
      }

      // Repeated bits collapse in the HashSet, and empty input gives an empty set.
      return scriptCommands;
    }
  }
}
