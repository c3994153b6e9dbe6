using ProFit.Framework.Components;
using System.ComponentModel;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Represents a cell in the acoustic analyzer climate.
    /// </summary>
    public class AcousticAnalyzerCellViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether to use the normal display style for both sides.
        /// </summary>
        public bool ShowNormal { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether to use the style for both sides disabled except on the right.
        /// </summary>
        public bool ShowRightOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the style for both sides disabled except on the left.
        /// </summary>
        public bool ShowLeftOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the mixed mode display style.
        /// </summary>
        public bool ShowMixed { get; set; } = false;

        /// <summary>
        /// Gets or sets the text to use when not in mixed mode.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the tooltip to use when not in mixed mode.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the tooltip should be enabled when not in mixed mode.
        /// </summary>
        public bool ToolTipEnabled { get; set; }

        /// <summary>
        /// Gets or sets the text to use for the right side when in mixed mode.
        /// </summary>
        public string RightText { get; set; }

        /// <summary>
        /// Gets or sets the tooltip to use for the right side when in mixed mode.
        /// </summary>
        public string RightToolTip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the tooltip should be enabled for the right side in mixed mode.
        /// </summary>
        public bool RightToolTipEnabled { get; set; }

        /// <summary>
        /// Gets or sets the text to use for the left side when in mixed mode.
        /// </summary>
        public string LeftText { get; set; }

        /// <summary>
        /// Gets or sets the tooltip to use for the left side when in mixed mode.
        /// </summary>
        public string LeftToolTip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the tooltip should be enabled for the left side when in mixed mode.
        /// </summary>
        public bool LeftToolTipEnabled { get; set; }

        /// <summary>
        /// Gets the display text based on the cell display style and the side.
        /// </summary>
        /// <param name="side">The side to retrieve the cell text for.</param>
        /// <returns>The display text.</returns>
        public string GetText(FittingSide side)
        {
            // A side-specific text wins only when it has visible characters; blank or whitespace
            // falls back to the shared Text.
            if (side == FittingSide.Right && !string.IsNullOrWhiteSpace(RightText))
            {
                return RightText;
            }

            if (side == FittingSide.Left && !string.IsNullOrWhiteSpace(LeftText))
            {
                return LeftText;
            }

            // Any side other than Right or Left, including Binaural, always gets the shared Text.
            return Text;
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
