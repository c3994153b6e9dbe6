using System.Diagnostics;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Represents tick data for dual sliders, including selection state and display properties.
    /// </summary>
    [DebuggerDisplay("{Label}{Selected ? \" Selected\" : \"\",nq}")]
    public class DualSliderTickData
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets whether this tick is selected
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets the label to display on the tick
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the minimum range label of the tick
        /// </summary>
        public string RangeMinLabel { get; set; }

        /// <summary>
        /// Gets or sets whether to use a bigger number for the tick label
        /// </summary>
        public bool UseAlternateTickTemplate { get; set; }

        /// <summary>
        /// Indicates whether tick selection should only update on drag release rather than during dragging.
        /// </summary>
        public bool SelectOnDragReleaseOnly { get; set; }

        /// <summary>
        /// Optional parameter
        /// </summary>
        public object Param { get; set; }

        #endregion
    }
}
