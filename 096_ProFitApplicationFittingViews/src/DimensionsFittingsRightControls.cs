namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// The dimensions of the controls on the right of the fitting screen (resource "DimensionsFittings.RightControls"):
    /// the size of the view box a control panel is scaled into. Their values are set where the resource is declared.
    /// </summary>
    public class DimensionsFittingsRightControls
    {
        public double ViewboxWidth { get; set; }

        public double ViewboxHeight { get; set; }
    }
}
