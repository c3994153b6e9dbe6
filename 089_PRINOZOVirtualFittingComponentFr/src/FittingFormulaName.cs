/*
 * Names a fitting formula as a string enumeration and maps each name to a numeric Id through one
 * static table. FromId looks an Id up in that table, and the Id property reads it back from Name.
 * FittingFormulaCount reports the table's entry count.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
   public class FittingFormulaName : StringEnumerationBase<FittingFormulaName>
   {
      public static FittingFormulaName Undefined { get; } = new FittingFormulaName("Undefined");
      public static FittingFormulaName Nalr { get; } = new FittingFormulaName("Nalr");
      public static FittingFormulaName NalNonlinear { get; } = new FittingFormulaName("NalNonlinear");
      public static FittingFormulaName Wfa { get; } = new FittingFormulaName("Wfa");
      public static FittingFormulaName Dslio5Rule { get; } = new FittingFormulaName("Dslio5Rule");
      public static FittingFormulaName Estat { get; } = new FittingFormulaName("Estat");
      public static FittingFormulaName NalNl2 { get; } = new FittingFormulaName("NalNl2");
      public static FittingFormulaName NotApplicable { get; } = new FittingFormulaName("NotApplicable");
      public static FittingFormulaName Elroto { get; } = new FittingFormulaName("Elroto");
      public static FittingFormulaName Music { get; } = new FittingFormulaName("Music");
      public static FittingFormulaName Genesis { get; } = new FittingFormulaName("Genesis");
      public static FittingFormulaName NalNl3 { get; } = new FittingFormulaName("NalNl3");

      public bool UsesBoneConductionOnly = false;

      /// <summary>
      /// Ids are not contiguous (Nalr is 1, NalNonlinear 12), and Undefined uses -1. A name added
      /// as a static property also needs an entry here, or reading its Id throws
      /// KeyNotFoundException.
      /// </summary>
      private static Dictionary<string, int> _fittingFormulaIDReference = new Dictionary<string, int>
      {
        { "Undefined", -1 }, { "Nalr", 1 }, { "NalNonlinear", 12 }, { "Wfa", 14 }, { "Dslio5Rule", 15 },
        { "Estat", 16 }, { "NalNl2", 18 }, { "NotApplicable", 19 }, { "Elroto", 20 }, { "Music", 23 },
        { "Genesis", 25 }, { "NalNl3", 26 }
      };

      public static FittingFormulaName FromId(int id)
      {
         if (_fittingFormulaIDReference.ContainsValue(id) == false)
         {
            throw new ArgumentOutOfRangeException(FormattableString.Invariant($"There is no {nameof(FittingFormulaName)} with the Id {id}."));
         }

         // Builds a new instance from the matching key rather than returning the static property.
         // For example, FromId(18) yields a new object named NalNl2 whose Id reads back 18.
         return new FittingFormulaName(_fittingFormulaIDReference.First(x => x.Value == id).Key);
      }

      public static int FittingFormulaCount()
      {
         // Counts every table entry, Undefined and NotApplicable included, so this is 12.
         return _fittingFormulaIDReference.Count;
      }

      public FittingFormulaName() { }

      public FittingFormulaName(string formula)
         : base(formula)
      {
      }

      /// <summary>
      /// Linear fitting formulas are ones that don't have an AGC profile mapping, but we still want to apply
      /// the wideband pinna.
      /// </summary>
      public bool IsLinearFittingFormula
      {
         get
         {
            return Name == Wfa || Name == Nalr;
         }
      }

      /// <summary>
      /// ID is used by when setting parameters by dataset or header style e.g. for a FittingStyleOutputModel
      /// </summary>
      public int Id
      {
         get
         {
            // A null or blank Name gives -1, the same value Undefined maps to. Any other name
            // missing from the table throws rather than falling back.
            if (!string.IsNullOrWhiteSpace(Name))
            {
               return _fittingFormulaIDReference[Name];
            }
            else
            {
               return -1;
            }
         }
      }
   }
}
