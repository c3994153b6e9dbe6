using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System;
using System.Globalization;

namespace ProFit.Application.FittingLogicCore.Extensions
{
   /// <summary>
   /// A static class for mapping enum values to their corresponding catalog strings.
   /// </summary>
   public static class EnumToCatStringMapper
   {
      /// <summary>
      /// Returns a string capturing a <see cref="RealTimeDataType"/> from the resource catalog using the UITranslator.
      /// </summary>
      /// <param name="r">The enum.</param>
      /// <returns>Returns the string.</returns>
      public static string GetCatString(this RealTimeDataType r)
      {
         // Any other data type gives an empty label, not an exception.
         switch (r)
         {
            case RealTimeDataType.InputAndGain:
               return UITranslator.GetString(ProFitStringKeys.InputOutput_Input_GainSizedLabel);
            case RealTimeDataType.Input:
               return UITranslator.GetString(ProFitStringKeys.InputOutput_Input_Label);
            case RealTimeDataType.Output:
               return UITranslator.GetString(ProFitStringKeys.InputOutput_Output_Label);
            default:
               return String.Empty;
         }
      }

      /// <summary>
      /// Returns a string capturing a <see cref="ModelingVent"/> from the resource catalog using the UITranslator.
      /// </summary>
      /// <param name="vent">The vent.</param>
      /// <param name="showMeasurements">If measurements should be shown.</param>
      /// <returns>Returns the Vent's string.</returns>
      public static string GetCatString(this ModelingVent vent, bool showMeasurements = true)
      {
         // Open and Occluded always use the plain key. For example, showMeasurements false with
         // another vent value builds "Adjustment_Vent_<vent>_NoMeasurements".
         string noMeasurement = (showMeasurements || vent == ModelingVent.Open || vent == ModelingVent.Occluded ? String.Empty : "_NoMeasurements");
         // Invariant formatting keeps the resource key independent of the current culture, because
         // the enum name becomes part of the key.
         return NGTranslationUtils.GetMelverexString(FormattableString.Invariant($"Adjustment_Vent_{vent}{noMeasurement}"));
      }

      /// <summary>
      /// Returns an abbreviated string depending on side.
      /// </summary>
      /// <param name="side">The <see cref="FittingSide"/>.</param>
      /// <param name="lowercase">Whether the string should be lowercase.</param>
      /// <param name="pluralOption">The string's <see cref="SideStringPluralOption"/>.</param>
      /// <returns>Returns the side's string (lowered or not lowered).</returns>
      public static string GetCommonSideString(this FittingSide side, bool lowercase = false, SideStringPluralOption pluralOption = SideStringPluralOption.Binaural)
      {
         // This only chooses between the two casings; a side or plural option with no mapping
         // still returns an empty string.
         return lowercase
            ? side.GetLowercaseSideString(pluralOption)
            : side.GetCapitalizedSideString(pluralOption);
      }

      /// <summary>
      /// Returns an abbreviated and capitalized string depending on side.
      /// </summary>
      /// <param name="side">The <see cref="FittingSide"/>.</param>
      /// <param name="pluralOption">The string's <see cref="SideStringPluralOption"/>.</param>
      /// <returns>Returns the capitalized side's string.</returns>
      public static string GetCapitalizedSideString(this FittingSide side, SideStringPluralOption pluralOption = SideStringPluralOption.Binaural)
      {
         switch (side)
         {
            case FittingSide.Left:
               return UITranslator.GetString(ProFitStringKeys.Adjustment_SideLeft_CommonString);
            case FittingSide.Right:
               return UITranslator.GetString(ProFitStringKeys.Adjustment_SideRight_CommonString);
            case FittingSide.Binaural:
               // Binaural has three wordings and the caller chooses between them; an unknown
               // option gives an empty string.
               return pluralOption switch
               {
                  SideStringPluralOption.Binaural => UITranslator.GetString(ProFitStringKeys.Adjustment_SideBinaural_CommonString),
                  SideStringPluralOption.Both => UITranslator.GetString(ProFitStringKeys.Adjustment_SideBoth_CommonString),
                  SideStringPluralOption.RightAndLeft => UITranslator.GetString(ProFitStringKeys.Adjustment_SideRightAndLeft_CommonString),
                  _ => String.Empty,
               };
            default:
               return String.Empty;
         }
      }

      /// <summary>
      /// Returns an abbreviated and lowercased string depending on side.
      /// </summary>
      /// <param name="side">The <see cref="FittingSide"/>.</param>
      /// <param name="pluralOption">The string's <see cref="SideStringPluralOption"/>.</param>
      /// <returns>Returns the lowered side's string.</returns>
      public static string GetLowercaseSideString(this FittingSide side, SideStringPluralOption pluralOption = SideStringPluralOption.Binaural)
      {
         switch (side)
         {
            case FittingSide.Left:
               return UITranslator.GetString(ProFitStringKeys.Adjustment_SideLeft_LowercaseCommonString);
            case FittingSide.Right:
               return UITranslator.GetString(ProFitStringKeys.Adjustment_SideRight_LowercaseCommonString);
            case FittingSide.Binaural:
               return pluralOption switch
               {
                  SideStringPluralOption.Binaural => UITranslator.GetString(ProFitStringKeys.Adjustment_SideBinaural_LowercaseCommonString),
                  SideStringPluralOption.Both => UITranslator.GetString(ProFitStringKeys.Adjustment_SideBoth_LowercaseCommonString),
                  SideStringPluralOption.RightAndLeft => UITranslator.GetString(ProFitStringKeys.Adjustment_SideRightAndLeft_LowercaseCommonString),
                  _ => String.Empty,
               };
            default:
               return String.Empty;
         }
      }

      /// <summary>
      /// Returns an abbreviated and markdown-emphasized string depending on side.
      /// </summary>
      /// <param name="side">The <see cref="FittingSide"/>.</param>
      /// <param name="pluralOption">The string's <see cref="SideStringPluralOption"/>.</param>
      /// <returns>Returns the markdown-emphasized string.</returns>
      public static string GetEmphasisMarkdownSideString(this FittingSide side, SideStringPluralOption pluralOption = SideStringPluralOption.RightAndLeft)
      {
         // The default plural option here is RightAndLeft, unlike the Binaural default of the
         // capitalized and lowercase variants.
         switch (side)
         {
            case FittingSide.Left:
               return UITranslator.GetString(ProFitStringKeys.Adjustment_SideLeft_EmphasisMarkdownString);
            case FittingSide.Right:
               return UITranslator.GetString(ProFitStringKeys.Adjustment_SideRight_EmphasisMarkdownString);
            case FittingSide.Binaural:
               return pluralOption switch
               {
                  SideStringPluralOption.Binaural => UITranslator.GetString(ProFitStringKeys.Adjustment_SideBinaural_EmphasisMarkdownString),
                  SideStringPluralOption.Both => UITranslator.GetString(ProFitStringKeys.Adjustment_SideBoth_EmphasisMarkdownString),
                  SideStringPluralOption.RightAndLeft => UITranslator.GetString(ProFitStringKeys.Adjustment_SideRightAndLeft_EmphasisMarkdownString),
                  _ => String.Empty,
               };
            default:
               return String.Empty;
         }
      }

      /// <summary>
      /// Retrieves either the singular or plural version of the given string, depending on the <see cref="FittingSide"/>,
      /// with the given format parameters. Side strings are capitalized by default.
      /// </summary>
      /// <param name="side">The fitting side.</param>
      /// <param name="singularString">The string corresponding to either <see cref="FittingSide.Left"/> or <see cref="FittingSide.Right"/>.</param>
      /// <param name="pluralString">The string corresponding to <see cref="FittingSide.Binaural"/>.</param>
      /// <param name="styleOption">An optional style selection. Defaults to capitalized.</param>
      /// <param name="pluralOption">Optional plural style selection.</param>
      /// <param name="formatParams">The parameters for formatting the plural string with. Note: The plural string <em>must</em> incorporate {0} as
      /// the label, and the result value, therefore, must incorporate an additional string at the front.</param>
      /// <returns>The formatted string.</returns>
      public static string FormatPluralSideString(this FittingSide side, string singularString, string pluralString, SideStringStyle styleOption, SideStringPluralOption pluralOption, params string[] formatParams)
      {
         // Get the side string
         string sideString = styleOption switch
         {
            SideStringStyle.Lowercase => side.GetLowercaseSideString(pluralOption),
            SideStringStyle.EmphasisMarkdown => side.GetEmphasisMarkdownSideString(pluralOption),
            _ => side.GetCapitalizedSideString(pluralOption)
         };

         // Format the catalog string and return
         if (side is FittingSide.Binaural)
         {
            // With the Binaural plural option the side label is not inserted, so formatParams fill
            // {0} onward. Otherwise the side label becomes {0} and formatParams shift to {1}
            // onward.
            return pluralOption is SideStringPluralOption.Binaural
               ? string.Format(CultureInfo.InvariantCulture, pluralString, formatParams)
               : string.Format(CultureInfo.InvariantCulture, pluralString, [sideString, .. formatParams]);
         }

         // For Left and Right, and for any other side, the side label is always {0}. For example,
         // singular "{0} ear: {1}" with params ["20"] gives "Left ear: 20".
         return string.Format(CultureInfo.InvariantCulture, singularString, [sideString, .. formatParams]);
      }
   }
}
