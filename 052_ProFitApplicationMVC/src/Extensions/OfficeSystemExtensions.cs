/*
 * Builds the saved hearing-aid data for one fitting side from a saved session fitting. It looks
 * the fitting up again by token in the office system root. If the fitting is on the requested
 * side, it fetches when needed and reads the deserialized controller, firmware version and cable
 * size. Otherwise it repeats the search on the fitting's sibling.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.Definition.FirmwareStructures;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;

namespace ProFit.Application.MVC.Extensions
{
   public static class OfficeSystemExtensions
   {
      /// <summary>
      /// Retrieves saved data information for a side of a saved session Fitting
      /// </summary>
      public static ISavedSessionHearingAidData GetSavedSessionHearingAidDataForSide(this IOfficeSystemFitting sessionFitting, FittingSide side, bool forceFetch = false)
      {
         if (sessionFitting == null)
            return null;

         // Works on the instance registered in the office system root, not on the passed object;
         // an unknown token ends with null.
         var saveFitting = (IOfficeSystemFitting)OfficeSystemRoot.Instance.FindExistingItem(sessionFitting.Token.TokenID);
         if (saveFitting == null)
            return null;

         if (SideUtil.GetOfficeSystemSide(side) == saveFitting.Side)
         {
            // forceFetch reloads even when the fitting does not report NeedsFetch.
            if (saveFitting.NeedsFetch || forceFetch)
               saveFitting.Fetch();

            // If the fitting is not a state serializer, all three values are null but a data
            // object is still returned.
            var stateSerializer = saveFitting.Fitting as IFittingStateSerializer;
            IMarketedHearingAidController mhac = stateSerializer?.DeserializedMHAC;
            FirmwareVersion firmwareVersion = stateSerializer?.DeserializedFirmwareVersion;
            var cableSize = stateSerializer?.DeserializedRicCableSize;


            return new SavedSessionHearingAidData(mhac, firmwareVersion, cableSize); 
         }
         
         // A null sibling ends the search with null through the first check.
         return GetSavedSessionHearingAidDataForSide(saveFitting.Sibling, side, forceFetch);
      }
   }
}
