/*
 * Asks for confirmation to clear a data log, given the requested side and the allowed side, and
 * returns a side.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
   public interface IConfirmResetDataLogServices
   {
      FittingSide ConfirmResetDataLog(FittingSide sideRequestedToClear, FittingSide sideAllowedToClear);
   }
}
