/*
 * Picks the axis, horizontal or vertical, along which something stretches.
 */
namespace ProFit.Controls.General.WPF
{
    public enum StretchAxis
    {
        Horizontal,
        Vertical
    };
}
