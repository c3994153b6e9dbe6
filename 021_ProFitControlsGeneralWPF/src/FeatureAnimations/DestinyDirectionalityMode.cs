/*
 * Like DirectionalityMode, but with Disabled in place of Dynamic.
 */
namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    public enum DestinyDirectionalityMode
    {
        Omni,
        Directional,
        Disabled
    }
}
