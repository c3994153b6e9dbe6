/*
 * Minimal contract for an animation that can be started and stopped.
 */
namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    public interface IWpfAnimation
    {
        void Start();
        void Stop();
    }
}
