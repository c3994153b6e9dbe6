/*
 * Negative codes for one or two custom-labelled buttons, passed around by casting into
 * MessageBoxButtons.
 */
namespace ProFit.Controls.CustomMessageCore
{
    public enum CustomMessageBoxButtons
    {
        Custom1 = -1,
        Custom1Custom2 = -2
    }
}
