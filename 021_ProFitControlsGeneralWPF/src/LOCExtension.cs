using System;
using System.Windows.Markup;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// {LOC key}: the translated text of a string key, read once when the markup loads.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LOCExtension : MarkupExtension
    {
        public LOCExtension()
        {
        }

        public LOCExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return string.IsNullOrEmpty(Key) ? string.Empty : UITranslator.GetString(Key);
        }
    }
}
