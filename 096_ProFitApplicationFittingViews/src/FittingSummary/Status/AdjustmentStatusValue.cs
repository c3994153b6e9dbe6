namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    /// <summary>
    /// A selectable position of an adjustment together with its display text and tooltip
    /// </summary>
    public struct AdjustmentStatusValue<T>
    {
        public T Key;

        public string Text;

        /// <summary>
        /// The tooltip is optional and stays null when omitted.
        /// </summary>
        public AdjustmentStatusValue(T key, string value, string tooltip = null)
        {
            Key = key;
            Text = value;
            ToolTip = tooltip;
        }

        /// <summary>
        /// Tooltip for this position
        /// </summary>
        public string ToolTip { get; private set; }

        /// <summary>
        /// Returns the display text so controls that bind to the struct directly show the label.
        /// </summary>
        public override readonly string ToString()
        {
            return Text;
        }
    }
}
