using System.Windows;
using System.Windows.Media;

namespace ProFit.Framework.Components.Accessibility
{
    /// <summary>
    /// Holds the accessibility mode views take their fonts from. The default mode is the system's message font in its
    /// bold weight's family for headers and one and a third times the system's message font size for large text.
    /// </summary>
    public static class AccessibilityModeManager
    {
        public static AccessibilityMode DefaultAccessibilityMode { get; } =
            new AccessibilityMode(SystemFonts.MessageFontFamily ?? new FontFamily("Segoe UI"), SystemFonts.MessageFontSize * 4 / 3);
    }
}
