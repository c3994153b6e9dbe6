namespace PRINOZO.Common.Definition.FirmwareStructures
{
    /// <summary>
    /// Platform generations that begin a family of platforms, for comparisons such as
    /// "platform &lt; FirmwarePlatformFamily.Genesis". Genesis, the family whose firmware updates
    /// preserve the fitting, begins with the first Piccolo platform.
    /// </summary>
    public static class FirmwarePlatformFamily
    {
        public const FirmwarePlatform Genesis = FirmwarePlatform.Lamarr;
    }
}
