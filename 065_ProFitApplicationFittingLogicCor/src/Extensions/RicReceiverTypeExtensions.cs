using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FeatureCommands;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System.Runtime.CompilerServices;

namespace ProFit.Application.FittingLogicCore.Extensions
{
   /// <summary>
   /// Extension methods for <see cref="RicReceiverType"/>.
   /// </summary>
   public static class RicReceiverTypeExtensions
   {
      /// <summary>
      /// Gets the key to lookup the localized string for the specified <see cref="RicReceiverType"/>.
      /// </summary>
      /// <param name="type">The receiver type.</param>
      /// <returns>The key for looking up the receiver type's localized string.</returns>
      public static ProFitStringKeys GetStringKey(this RicReceiverType type)
      {
         // Only these four receiver types have a label key; every other type, including Unknown,
         // maps to ProFitStringKeys.None.
         var receiverType = type;
         return receiverType == RicReceiverType.Stock ? ProFitStringKeys.CustomBeltSelection_StockReceiver_Label
                 : receiverType == RicReceiverType.CustomAP ? ProFitStringKeys.CustomBeltSelection_ModelReceiver_Label
                 : receiverType == RicReceiverType.CustomHealthable ? ProFitStringKeys.CustomBeltSelection_HealthableReceiver_Label
                 : receiverType == RicReceiverType.StockWithMic ? ProFitStringKeys.CustomBeltSelection_StockReceiverWithMic_Label
                 : ProFitStringKeys.None;
      }

      /// <summary>
      /// Only StockWithMic maps to the MIC cable; every other receiver type, Unknown included, uses
      /// Standard.
      /// </summary>
      public static RicCableType GetCableType(this RicReceiverType receiverType)
      {
         return receiverType == RicReceiverType.StockWithMic ? RicCableType.MIC : RicCableType.Standard;
      }
   }
}
