/*
 * Three directionality settings, which SMNRDirectionalityMode extends with a fourth one.
 */
namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    public enum DirectionalityMode
    {
        Omni,
        Directional,
        Dynamic
    }
}
