/*
 * Represents how deep a fitting sits as one of three named values and converts it between that
 * name, a one-character style suffix and an unsigned integer code. Each conversion compares Name
 * strings, so an instance built from the same string behaves like the static one. A name or code
 * outside the three throws InvalidDataException.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   public class FitDepth : StringEnumerationBase<FitDepth>
   {
      public static FitDepth Aperture { get; } = new FitDepth("Aperture");
      public static FitDepth FirstBend { get; } = new FitDepth("FirstBend");
      public static FitDepth SecondBend { get; } = new FitDepth("SecondBend");

      public FitDepth() { }

      public FitDepth(string fitDepth)
         : base(fitDepth)
      {
      }

      public string GetStyleSuffix()
      {
         if (Name == Aperture.Name)
         {
            return "A";
         }
         else if (Name == FirstBend.Name)
         {
            return "1";
         }
         else if (Name == SecondBend.Name)
         {
            return "2";
         }
         else
         {
            throw new System.IO.InvalidDataException($"FitDepth of '{this.Name}' not supported.");
         }
      }

      public uint ToUnsignedInt()
      {
         if (Name == Aperture.Name)
         {
            return 0;
         }
         else if (Name == FirstBend.Name)
         {
            return 1;
         }
         else if (Name == SecondBend.Name)
         {
            return 2;
         }
         else
         {
            throw new System.IO.InvalidDataException($"FitDepth of '{this.Name}' not supported.");
         }
      }

      /// <summary>
      /// A null code maps to null rather than throwing, so an absent depth stays absent. For
      /// example, 1 returns the shared FirstBend instance, and 3 throws.
      /// </summary>
      public static FitDepth FromUnsignedInt(uint? fitDepth)
      {
         if (fitDepth == null)
         {
            return null;
         }

         switch (fitDepth)
         {
            case 0:
               return Aperture;
            case 1:
               return FirstBend;
            case 2:
               return SecondBend;
            default:
               throw new System.IO.InvalidDataException($"FitDepth of '{fitDepth}' not supported.");
         }
      }
   }
}
