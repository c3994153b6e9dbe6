namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   /// <summary>
   /// Options for the MPO adjuster and compression limits; both flags default to false, which gives
   /// the usual 2 dB steps and a ratio limit of 3.0.
   /// </summary>
   public record MecoFeatureFactoryOptions
   {
      /// <summary>
      /// Use 1dB step size in MPO Adjuster, rather than the usual 2dB. Could be useful for streminiaturized products.
      /// </summary>
      public bool UseOneDecibelStepSize { get; init; }

      /// <summary>
      /// Support Compression Ratios above 3.0, up to 7.5. Especially useful for NDRC-type products.
      /// </summary>
      public bool SupportHighCompressionRatios { get; init; }

      /// <summary>
      /// Returns a copy with both flags set, so the original instance is left unchanged.
      /// </summary>
      public MecoFeatureFactoryOptions WithNarrowDynamicRangeCompression()
      {
         return this with { UseOneDecibelStepSize = true, SupportHighCompressionRatios = true };
      }

      /// <summary>
      /// The limit depends only on SupportHighCompressionRatios: 3.0 when it is off, 7.5 when it is
      /// on.
      /// </summary>
      public double GetDefaultMaximumCompressionRatio()
      {
         if (SupportHighCompressionRatios == false)
         {
            return 3.0;
         }
         else
         {
            return 7.5;
         }
      }

      /// <summary>
      /// Step size in decibels for the position map: 2 normally, 1 when UseOneDecibelStepSize is
      /// set.
      /// </summary>
      public int GetPositionMapStepSize()
      {
         if (UseOneDecibelStepSize == false)
         {
            return 2;
         }
         else
         {
            return 1;
         }
      }
   }
}
