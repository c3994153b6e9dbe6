/*
 * Converts sides between the office-system and fitting enumerations. GetDormerex2Side converts
 * office-system sides to the selection Side type. GetOfficeSystemSide converts fitting sides to
 * office-system sides.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;

namespace ProFit.Application.MVC
{
   public static class SideUtil
   {
      public static Side GetDormerex2Side (OfficeSystemSide side)
      {
         // Unknown throws; any value matching no case returns this default.
         Side result = default;

         switch (side)
         {
            case OfficeSystemSide.Unknown:
               throw new ArgumentException(@"The side specified cannot be unknown", nameof(side));
            case OfficeSystemSide.Left:
               result = Side.Left;
               break;
            case OfficeSystemSide.Right:
               result = Side.Right;
               break;
         }

         return result;
      }

      public static OfficeSystemSide GetOfficeSystemSide(FittingSide side)
      {
         switch (side)
         {
            case FittingSide.Right:
               return OfficeSystemSide.Right;
            case FittingSide.Left:
               return OfficeSystemSide.Left;
         }

         // Any fitting side other than Right or Left maps to Unknown.
         return OfficeSystemSide.Unknown;
      }
   }
}
