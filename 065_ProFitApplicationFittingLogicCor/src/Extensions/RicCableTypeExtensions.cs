/*
 * Maps a RIC cable type to its localized label.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Extensions
{
   public static class RicCableTypeExtensions
   {
      public static string ToLocalizedString(this RicCableType cableType)
      {
         // Types without a label key fall back to the enum name.
         return cableType switch
         {
            RicCableType.Standard => UITranslator.GetString(ProFitStringKeys.CustomBeltSelection_StandardCable_Label),
            RicCableType.MIC => UITranslator.GetString(ProFitStringKeys.CustomBeltSelection_MicCable_Label),
            _ => cableType.ToString(),
         };
      }
   }
}
