/*
 * Defines one shared integer constant, -32767, named as a no-data marker.
 */
namespace ProFit.Framework.Components.Curves
{
    public static class Constants
    {
        public const int NO_DATA = -32767;
    }
}
