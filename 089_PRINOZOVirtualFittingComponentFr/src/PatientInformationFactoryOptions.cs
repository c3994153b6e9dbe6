namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   /// <summary>
   /// Option record for building patient information; with the default of false, every member is
   /// included.
   /// </summary>
   public record PatientInformationFactoryOptions
   {
      /// <summary>
      /// This will only include members related to an audiogram. This may be used in cases where we have screening results, but don't
      /// want them to be used in a fitting (for now). Not used by RunFittingController.
      /// </summary>
      public bool OnlyIncludeAudiogramMembers { get; init; } = false;
   }
}
