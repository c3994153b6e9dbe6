namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   /// <summary>
   /// Options for the music feature; when no value is given, music rules run as usual.
   /// </summary>
   public record MusicFeatureFactoryOptions
   {
      /// <summary>
      /// Intented for an OtoPairing where there are separate presets for music and speech.
      /// In that case we've already figured out what music recommendations should be.
      /// Default = false.
      /// </summary>
      public bool ForceSkipMusicRules { get; init; }
   }
}
