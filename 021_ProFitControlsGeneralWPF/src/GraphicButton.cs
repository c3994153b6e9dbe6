namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A repeating button drawn from artwork (one brush per state), as the sliders' step buttons and
    /// the option choices use it; its x:Name tells which step or side it stands for.
    /// </summary>
    public class GraphicButton : ArtworkButton
    {
    }
}
