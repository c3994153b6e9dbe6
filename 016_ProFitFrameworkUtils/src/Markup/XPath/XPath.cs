using System;
using System.Windows.Markup;

namespace ProFit.Framework.Utils.Markup.XPath
{
    /// <summary>
    /// {XPath EnclosingControlType=Group}: the UI automation path of an element through the control type that encloses
    /// it, "//Group/*" for that example (any element directly inside an element of that control type); with no control
    /// type, "//*".
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class XPath : MarkupExtension
    {
        public string EnclosingControlType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return string.IsNullOrEmpty(EnclosingControlType) ? "//*" : "//" + EnclosingControlType + "/*";
        }
    }
}
