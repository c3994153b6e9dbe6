using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore.FeatureCommandParameters
{
   /// <summary>
   /// Class that contains the data required to swap the fit of a left and/or right side.
   /// This class should contain all state data required to complete the Wizard and execute the
   /// Swap Fit feature.
   /// </summary>
   public class SwapFitWizardData
   {
      public IReadOnlyPair<ISavedSessionHearingAidData> SavedSessionData { get; set; }

      public IReadOnlyPair<SettingsData> SettingsData { get; } = new Pair<SettingsData>(new SettingsData(), new SettingsData());

      public FittingSide SmartCopySide { get; set; }

      public FittingSide SwapFitSide { get; set; }

      /// <summary>
      /// Lazily creates one Guid and reuses it for every later read, so each side of a binaural
      /// swap shares the same key. For a single side it is null.
      /// </summary>
      public Guid? BinauralSyncKey
      {
         get
         {
            // Changing SwapFitSide away from Binaural and back keeps the key that was created
            // earlier.
            if (SwapFitSide == FittingSide.Binaural)
            {
               var key = _binauralSyncKey ?? Guid.NewGuid();
               _binauralSyncKey = key;
               return key;
            }
            else
            {
               return null;
            }
         }
      }

      private Guid? _binauralSyncKey;
   }
}
