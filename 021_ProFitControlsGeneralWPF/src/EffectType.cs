/*
 * Selects a visual effect, with None meaning no effect at all.
 */
namespace ProFit.Controls.General.WPF
{
    public enum EffectType
    {
        None,
        Explosion,
        Transporter
    }
}
