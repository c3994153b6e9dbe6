/*
 * Hands out colors from a fixed palette in round-robin order. ColorPicker keeps an index into its
 * palette array, returns the entry at that index on each read of NextColorDescription and wraps
 * back to the start after the last entry. RealTimeCaptureColorPicker reuses that cycling logic but
 * swaps in its own palette, whose entries carry names fetched through UITranslator.
 */
using System.Windows.Media;
using ProFit.Application.FittingLogicCore.RealTime;
using Shared.Framework.Components;

namespace ProFit.Application.FittingLogicCore.RealTime;

public class ColorPicker
{
    /// <summary>
    /// Protected so a derived class can replace the whole palette; the base list has 24 entries,
    /// each built with string.Empty as its description, so cycling through it repeats every 24
    /// reads.
    /// </summary>
    protected ColorDescription[] m_masterColors = new ColorDescription[]
        {
            new ColorDescription(System.Drawing.Color.Firebrick, string.Empty),    // dark red
            new ColorDescription(System.Drawing.Color.DarkOrange, string.Empty),
            new ColorDescription(System.Drawing.Color.MediumOrchid, string.Empty), // purple
            new ColorDescription(System.Drawing.Color.LightCoral, string.Empty),   //(is lighter)pink
            new ColorDescription(System.Drawing.Color.ForestGreen, string.Empty),
            new ColorDescription(System.Drawing.Color.Gold, string.Empty),         //yellow
            new ColorDescription(System.Drawing.Color.DodgerBlue, string.Empty),   // light blue
            new ColorDescription(System.Drawing.Color.DarkKhaki, string.Empty),    // dark yellow
            new ColorDescription(System.Drawing.Color.DarkCyan, string.Empty),     // teal
            new ColorDescription(System.Drawing.Color.DarkRed, string.Empty),
            new ColorDescription(System.Drawing.Color.MidnightBlue, string.Empty),
            new ColorDescription(System.Drawing.Color.PowderBlue, string.Empty),   // pale Blue
            new ColorDescription(System.Drawing.Color.OrangeRed, string.Empty),    // orange/red
            new ColorDescription(System.Drawing.Color.SteelBlue, string.Empty),
            new ColorDescription(System.Drawing.Color.SaddleBrown, string.Empty),  // Brown
            new ColorDescription(System.Drawing.Color.SeaGreen, string.Empty),     // Dark Greenish Blue
            new ColorDescription(System.Drawing.Color.SlateGray, string.Empty),    // Bluish Grey
            new ColorDescription(System.Drawing.Color.Sienna, string.Empty),       // Brownish
            new ColorDescription(System.Drawing.Color.Plum, string.Empty),
            new ColorDescription(System.Drawing.Color.MediumPurple, string.Empty), // Purple
            new ColorDescription(System.Drawing.Color.Chocolate, string.Empty),    // Brownish Orange
            new ColorDescription(System.Drawing.Color.CadetBlue, string.Empty),    // Cyan Bluish
            new ColorDescription(System.Drawing.Color.DeepPink, string.Empty),     // (is darker)Pink Purpish
            new ColorDescription(System.Drawing.Color.OliveDrab, string.Empty),    // Greenish Brown
        };

    /// <summary>
    /// Index of the entry the next read returns; starts at 0 and can equal the palette length after
    /// the last entry is handed out, until the next read wraps it.
    /// </summary>
    private int m_currentColorIndex;

    public ColorPicker() { }

    /// <summary>
    /// Makes the next read return the first palette entry again.
    /// </summary>
    public void Reset()
    {
        m_currentColorIndex = 0;
    }

    /// <summary>
    /// Reading this property has a side effect: each get advances the picker, so a second read or a
    /// debugger watch consumes a color.
    /// </summary>
    public ColorDescription NextColorDescription
    {
        get
        {
            // The wrap happens before the lookup, so with the 10-entry derived palette reads 1 to
            // 10 return entries 0 to 9 and leave the index at 10, and read 11 resets it to 0 and
            // returns the first entry.
            if (m_currentColorIndex >= m_masterColors.Length)
            {
                m_currentColorIndex = 0;
            }
            var colorDescription = m_masterColors[m_currentColorIndex];
            m_currentColorIndex++;
            return colorDescription;
        }
    }
}

public class RealTimeCaptureColorPicker : ColorPicker
{
    public RealTimeCaptureColorPicker() : base()
    {
        // Runs after the base field initializer, so the base palette is discarded and the index,
        // still 0, now walks these 10 entries; the names are fetched from UITranslator once, when
        // the picker is built.
        m_masterColors = new ColorDescription[]
        {
            new ColorDescription(System.Drawing.Color.FromArgb(0,0,0), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_BLACK)),
            new ColorDescription(System.Drawing.Color.FromArgb(51,153,51), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_GREEN)),
            new ColorDescription(System.Drawing.Color.FromArgb(51,204,255), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_BLUE)),
            new ColorDescription(System.Drawing.Color.FromArgb(51,0,153), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_INDIGO)),
            new ColorDescription(System.Drawing.Color.FromArgb(153,51,153), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_VIOLET)),
            new ColorDescription(System.Drawing.Color.FromArgb(255,51,255), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_FUCHSIA)),
            new ColorDescription(System.Drawing.Color.FromArgb(255,0,51), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_RED)),
            new ColorDescription(System.Drawing.Color.FromArgb(255,153,0), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_ORANGE)),
            new ColorDescription(System.Drawing.Color.FromArgb(255,255,102), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_YELLOW)),
            new ColorDescription(System.Drawing.Color.FromArgb(113,0,225), ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REALTIME_VOILET)),
        };
    }
}
