using System.Windows.Media;

namespace ProFit.Framework.Components.Accessibility
{
    /// <summary>
    /// The fonts of one accessibility mode that views bind their text to.
    /// </summary>
    public class AccessibilityMode
    {
        public AccessibilityMode(FontFamily heavyFontFamily, double standardFontSizeLarge)
        {
            HeavyFontFamily = heavyFontFamily;
            StandardFontSizeLarge = standardFontSizeLarge;
        }

        /// <summary>
        /// The heavy (bold) font family of headers.
        /// </summary>
        public FontFamily HeavyFontFamily { get; }

        /// <summary>
        /// The large size of standard text.
        /// </summary>
        public double StandardFontSizeLarge { get; }
    }
}
