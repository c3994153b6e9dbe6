using System;
using System.Globalization;
using System.Windows.Markup;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// How <see cref="TranslateExtension"/> cases the translated text.
    /// </summary>
    public enum CaseType
    {
        None,
        Sentence,
        UpperCase,
    }

    /// <summary>
    /// {Translate Key=..., CaseType=...}: the translated text of a string key, read once when the markup loads and
    /// cased as asked (Sentence: the first letter upper case; UpperCase: all of it).
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class TranslateExtension : MarkupExtension
    {
        public string Key { get; set; }

        public CaseType CaseType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var text = string.IsNullOrEmpty(Key) ? string.Empty : UITranslator.GetString(Key);
            switch (CaseType)
            {
                case CaseType.UpperCase:
                    return text.ToUpper(CultureInfo.CurrentCulture);
                case CaseType.Sentence:
                    return text.Length == 0 ? text : char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
                default:
                    return text;
            }
        }
    }
}
