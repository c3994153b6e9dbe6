/*
 * The first three members share names and integer values with DirectionalityMode.
 */
namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    public enum SMNRDirectionalityMode
    {
        Omni,
        Directional,
        Dynamic,
        AutomaticAdaptiveDirectionality
    }
}
