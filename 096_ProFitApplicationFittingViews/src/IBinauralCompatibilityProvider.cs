namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Provides information about compatibility of the binaural pair
    /// </summary>
    public interface IBinauralCompatibilityProvider
   {
      /// <summary>
      /// Returns a boolean indicating whether the binaural pair is incompatible.
      /// </summary>
      bool IsBinaurallyIncompatible { get; }
   }
}
