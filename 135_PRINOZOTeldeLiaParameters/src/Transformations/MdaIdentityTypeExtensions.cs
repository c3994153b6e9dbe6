using System;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
  /// <summary>
  /// <see cref="MdaIdentityType"/> extensions for MDA silicon memory.
  /// </summary>
  public static class MdaIdentityTypeExtensions
  {
    /// <summary>
    /// Gets the non-volatile memory block name.
    /// </summary>
    /// <param name="identityType"><see cref="MdaIdentityType"/>.</param>
    /// <returns>The non-volatile memory block name.</returns>
    [NotNull] public static string GetNonVolatileMemoryBlockName(this MdaIdentityType identityType)
    {
      // Fitting maps to user area B and Audiology to user area A; the letters do not follow the
      // order of the enum names.
      return identityType switch
      {
        MdaIdentityType.Fitting => "EEPROM_MDA_UserArea_B",
        MdaIdentityType.Audiology => "EEPROM_MDA_UserArea_A",
        MdaIdentityType.Engineering => "EEPROM_EngineeringIdentity",
        _ => throw new ArgumentOutOfRangeException(nameof(identityType), identityType,
          FormattableString.Invariant($"Unsupported MDA identity type: {identityType}."))
      };
    }

    /// <summary>
    /// Gets the volatile memory block name.
    /// </summary>
    /// <param name="identityType"><see cref="MdaIdentityType"/>.</param>
    /// <returns>The volatile memory block name.</returns>
    [NotNull] public static string GetVolatileMemoryBlockName(this MdaIdentityType identityType)
    {
      // The volatile names mirror the non-volatile ones with a RAM prefix. Any value not listed,
      // including undefined casts, throws.
      return identityType switch
      {
        MdaIdentityType.Fitting => "RAM_MDA_UserArea_B",
        MdaIdentityType.Audiology => "RAM_MDA_UserArea_A",
        MdaIdentityType.Engineering => "RAM_EngineeringIdentity",
        _ => throw new ArgumentOutOfRangeException(nameof(identityType), identityType,
          FormattableString.Invariant($"Unsupported MDA identity type: {identityType}."))
      };
    }
  }
}
