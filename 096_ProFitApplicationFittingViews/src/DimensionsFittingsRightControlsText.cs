namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// The text sizes of the controls on the right of the fitting screen (resource
    /// "DimensionsFittings.RightControlsText"). Their values are set where the resource is declared.
    /// </summary>
    public class DimensionsFittingsRightControlsText
    {
        public double ListBoxElementFontSize { get; set; }
    }
}
