/*
 * Compares the anomaly flags found in an Auto Fit run with those already seen, using bit masks. It
 * splits out the newly found flags and reduces everything to one result state by a fixed priority.
 */
namespace ProFit.Application.FittingLogicCore.AutoFit
{
   public class AdaptedAutofitAnomalies
   {
      public AdaptedAutofitAnomalies(AutoFitAnomalyFlags foundFlags, AutoFitAnomalyFlags previouslySeenFlags)
      {
         FoundAnomalyFlags = foundFlags;
         PreviouslySeenFlags = previouslySeenFlags;
      }

      public AutoFitAnomalyFlags GetNewAnomalyFlags()
      {
         // Keeps only the found bits that were not seen before. Example: found Leak|Wear with Wear
         // already seen gives Leak.
         return FoundAnomalyFlags & ~PreviouslySeenFlags;
      }

      /// <summary>
      /// Works out to found | previously seen, so flags seen earlier stay set even when they are
      /// not found again.
      /// </summary>
      public AutoFitAnomalyFlags GetCombinedAnomalyFlags()
      {
         var newFlags = GetNewAnomalyFlags();
         var prevFlags = PreviouslySeenFlags;
         return newFlags | prevFlags;
      }

      /// <summary>
      /// The checks run in priority order: a new unreliable measurement, then any unreliable
      /// measurement, then new wear, new leak, repeated leak and repeated wear. Example: found
      /// Leak|Wear with Wear already seen gives LeakDetectedFirst.
      /// </summary>
      public AutoFitResultState GetResultState()
      {
         var newFlags = GetNewAnomalyFlags();
         var flags = FoundAnomalyFlags;

         if (newFlags.HasFlag(AutoFitAnomalyFlags.UnreliableMeasurement))
            return AutoFitResultState.UnreliableMeasureFirst;

         if (flags.HasFlag(AutoFitAnomalyFlags.UnreliableMeasurement))
            return AutoFitResultState.UnreliableMeasureRepeat;

         if (newFlags.HasFlag(AutoFitAnomalyFlags.WearDetection))
            return AutoFitResultState.WearDetectionFirst;

         if (newFlags.HasFlag(AutoFitAnomalyFlags.LeakDetection))
            return AutoFitResultState.LeakDetectedFirst;

         if (flags.HasFlag(AutoFitAnomalyFlags.LeakDetection))
            return AutoFitResultState.LeakDetectedRepeat;

         if (flags.HasFlag(AutoFitAnomalyFlags.WearDetection))
            return AutoFitResultState.WearDetectionRepeat;

         return AutoFitResultState.Success;
      }

      /// <summary>
      /// Returns true whatever flags are held.
      /// </summary>
      public bool ShouldUpdateModel()
      {
         return true;
      }

      public AutoFitAnomalyFlags FoundAnomalyFlags { get; }

      public AutoFitAnomalyFlags PreviouslySeenFlags { get; }
   }
}
