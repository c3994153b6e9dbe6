namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   /// <summary>
   /// Options for the tinnitus feature; when no value is given, preset linking rules apply.
   /// </summary>
   public record TinnitusFactoryOptions
   {
      /// <summary>
      /// Many rules currently involve presets. When set, the rules that link the tinnitus masker to presets are ignored.
      /// </summary>
      public bool IgnorePresetLinking { get; init; }
   }
}
