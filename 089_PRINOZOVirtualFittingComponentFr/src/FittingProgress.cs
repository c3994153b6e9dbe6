namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   /// <summary>
   /// How far the fitting stored in a hearing aid has come. The aid stores the value as an integer;
   /// callers rank the stages by it (NotStarted, then PreTest, then Fit: the lesser of two is the
   /// earlier). The other names are the same stages as the device, the session and the navigation
   /// name them (the navigation's table maps Profile, Disconnected and Connected, and the fitting
   /// model's progress only takes NotStarted, PreTest and Fit, so those must be equal).
   /// </summary>
   public enum FittingProgress
   {
      /// <summary>The aid's progress could not be read.</summary>
      ReadError = -2,

      /// <summary>No fitting configuration is known.</summary>
      None = -1,

      NotStarted = 0,
      Virgin = NotStarted,
      Started = NotStarted,
      Profile = NotStarted,

      PreTest = 1,
      FirstFit = PreTest,
      InProgress = PreTest,
      Disconnected = PreTest,

      Fit = 2,
      FollowUp = Fit,
      Complete = Fit,
      Connected = Fit,
   }
}
