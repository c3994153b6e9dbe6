using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
  /// <summary>
  /// Extension methods on <see cref="FirmwareVersion"/>.
  /// </summary>
  public static class FirmwareVersionExtensionMethods
  {
    /// <summary>
    /// Attempts to parse a <see cref="FirmwareVersion"/> object from a give directory name.
    /// </summary>
    /// <param name="directoryName">The directory name.</param>
    /// <param name="versionValueCount">The version value.</param>
    /// <param name="firmwareVersion">The firmware version.</param>
    /// <returns></returns>
    public static bool TryParseFirmwareVersionFromDirectoryName(this string directoryName, out int versionValueCount, out FirmwareVersion firmwareVersion)
    {
      // Both outputs are reset first so a false return always leaves a zero count and a null
      // version.
      versionValueCount = 0;
      firmwareVersion = null;

      var tokens = directoryName.Split('_');

      int[] versionValues;
      // parse out each token
      try
      {
        // A non-numeric token throws FormatException and fails the parse; a token beyond int range
        // throws OverflowException, which is not caught here.
        versionValues =
          tokens.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
      }
      catch (FormatException)
      {
        return false;
      }

      // The count is reported even when the parse fails, so callers can tell a wrong token count
      // from a non-numeric name.
      versionValueCount = versionValues.Length;

      // "1_2_3_4" gives a native version with a trailing 0; "1_2_3_4_5" gives a factory version;
      // any other count fails.
      switch (versionValues.Length)
      {
        // Native
        case 4:
          firmwareVersion =
            new FirmwareVersion(versionValues[0], versionValues[1], versionValues[2], versionValues[3], 0);
          return true;

        // Factory
        case 5:
          firmwareVersion =
            new FirmwareVersion(versionValues[0], versionValues[1], versionValues[2], versionValues[3],
              versionValues[4]);
          return true;
      }

      return false;
    }
  }
}
