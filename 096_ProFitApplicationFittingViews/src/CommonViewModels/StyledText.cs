/*
 * Pairs a piece of text with a FontStyle and adds IList extension overloads that build such
 * entries. Each overload takes either raw text or a string key translated through UITranslator,
 * and uses Normal style unless a style is given. Overloads with args first run string.Format under
 * the invariant culture, so numbers in the args are not formatted for the user's locale.
 */
using System.Collections.Generic;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class StyledText
    {
        public StyledText(string text, FontStyle style = FontStyle.Normal)
        {
            Text = text;
            this.FontStyle = style;
        }

        public string Text { get; private set; }
        public FontStyle FontStyle { get; private set; }
    }

    public static class StyledTextExtensions
    {
        public static void Add(this IList<StyledText> list, string text) { list.Add(new StyledText(text, FontStyle.Normal)); }
        public static void Add(this IList<StyledText> list, ProFitStringKeys stringKey) { list.Add(new StyledText(ProFit.Framework.Components.UITranslator.GetString(stringKey), FontStyle.Normal)); }
        public static void Add(this IList<StyledText> list, FontStyle style, string text) { list.Add(new StyledText(text, style)); }
        public static void Add(this IList<StyledText> list, FontStyle style, ProFitStringKeys stringKey) { list.Add(new StyledText(ProFit.Framework.Components.UITranslator.GetString(stringKey), style)); }
        /// <summary>
        /// A call with no extra arguments binds to the matching plain overload rather than this
        /// params form, so braces in such text stay literal and are never formatted.
        /// </summary>
        public static void Add(this IList<StyledText> list, string text, params object[] args) { list.Add(new StyledText(string.Format(System.Globalization.CultureInfo.InvariantCulture, text, args), FontStyle.Normal)); }
        public static void Add(this IList<StyledText> list, ProFitStringKeys stringKey, params object[] args) { list.Add(new StyledText(string.Format(System.Globalization.CultureInfo.InvariantCulture, ProFit.Framework.Components.UITranslator.GetString(stringKey), args), FontStyle.Normal)); }
        public static void Add(this IList<StyledText> list, FontStyle style, string text, params object[] args) { list.Add(new StyledText(string.Format(System.Globalization.CultureInfo.InvariantCulture, text, args), style)); }
        public static void Add(this IList<StyledText> list, FontStyle style, ProFitStringKeys stringKey, params object[] args) { list.Add(new StyledText(string.Format(System.Globalization.CultureInfo.InvariantCulture, ProFit.Framework.Components.UITranslator.GetString(stringKey), args), style)); }
    }
}
