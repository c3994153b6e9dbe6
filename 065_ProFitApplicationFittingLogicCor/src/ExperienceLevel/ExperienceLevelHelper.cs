using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Framework.Components;
using System;
using System.Text;

namespace ProFit.Application.FittingLogicCore.ExperienceLevel
{
   /// <summary>
   /// Helper methods for experience levels.
   /// </summary>
   public static class ExperienceLevelHelper
   {
      /// <summary>
      /// Creates a <see cref="DisposableTransaction"/> that restores the current experience levels of all manual
      /// gain acclimation features. Automatic gain acclimation features are ignored.
      /// </summary>
      /// <param name="instruments">The instruments to restore the experience levels on.</param>
      /// <returns>A maintained <see cref="DisposableTransaction"/>.</returns>
      public static DisposableTransaction CreateMaintainedManualExperienceLevelTransaction(IReadOnlyPair<IFittingInstrument> instruments)
      {
         // Get the current experience level, which we need to restore later
         IReadOnlyPair<GainExperience?> initialExperience = instruments.Convert(fi => fi.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>())
            .Convert(feature =>
            {
               // Automatic mode gives null, which is skipped later on restore. A side with no
               // hearing aid or no acclimation component also gives null.
               if (feature == null || feature.IsInAutomaticMode)
               {
                  return null;
               }

               // The position is captured now, so the transaction restores this value whatever
               // happens in between.
               return feature.ManualGainAcclimation.ExperienceLevel.Position;
            });

         // Get the transaction action, which restores the original manual feature experience levels for each side.
         Action? transactionAction = () => initialExperience.ForEachSide((experience, side) =>
         {
            // The feature is looked up again when the action runs, so the position is written to
            // whatever component is present then.
            var feature = instruments[side].VirtualHearingAid?.GetComponent<IGainAcclimationFeature>();
            if (feature != null && experience != null)
            {
               feature.ManualGainAcclimation.ExperienceLevel.Position = experience;
            }
         });

         // The restore runs through the transaction, which callers are expected to dispose when
         // their changes are finished.
         return new DisposableTransaction(transactionAction);
      }
   }
}
