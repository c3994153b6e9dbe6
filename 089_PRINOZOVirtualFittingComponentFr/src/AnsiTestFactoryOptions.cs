namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   /// <summary>
   /// Options for the ANSI test feature. When no value is given, the ANSI test operation is
   /// preferred over full-on gain so that the sensor mode is kept.
   /// </summary>
   public record AnsiTestFactoryOptions
   {
      /// <summary>
      /// During fitting the hardware test box volume is typically adjusted to ensure the level is stable. If this volume adjustment
      /// is done while attempting to run an ANSI test then the sensor mode will change and the audiogram will be invalid. This is
      /// related to the use case where we've switched to the BA and the Failed Earphone Objective has changed to ("Auto") failed.
      /// When that happens, we want to use the PlayAnsiTestOperation instead of PlayFullOnGainOperation, so the sensor mode won't
      /// get set back to the default. Optionally we can force the full on gain operation to be used.
      /// </summary>
      public bool ForceVolumeForFullOnGainMode { get; init; }
   }
}
