/*
 * Shows a Windows Forms color dialog preset to the given ARGB channels and returns the picked
 * color's channels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Shared.Framework.Win32
{
    public static class ColorPickerHelper
    {
        public static (byte A, byte R, byte G, byte B)? ShowColorPicker(byte a, byte r, byte g, byte b)
        {
            using var cd = new ColorDialog { Color = Color.FromArgb(a, r, g, b) };
            if (cd.ShowDialog() == DialogResult.OK)
                return (cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
            // Any result but OK, such as Cancel, yields null.
            return null;
        }
    }
}
