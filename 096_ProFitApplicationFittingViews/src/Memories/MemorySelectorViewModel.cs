namespace ProFit.Application.FittingViews.Memories
{
    using System.Globalization;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.DataLogging;
    using ProFit.Framework.Components;
    using Zenrovio.Shared.Framework.MVVM;

    /// <summary>
    /// This class is used to filter presets to show those that are viewable and may support both ears.
    /// </summary>
    public class MemorySelectorViewModel : BaseNotifyPropertyChanged, ISideSwitchingSupport
    {
        private string? rightLabel;
        private string? leftLabel;
        private FittingSide currentSide = FittingSide.Undefined;
        private bool isChecked;
        private int memoryIndex;
        private bool isCustomPreset;

        /// <summary>
        /// Gets or sets a value indicating whether the corresponding preset is selected.
        /// </summary>
        public bool IsChecked
        {
            get => this.isChecked;
            set => this.SetProperty(ref this.isChecked, value);
        }

        /// <summary>
        /// Gets or sets the memory index corresponding to the preset index in the virtual hearing aid.
        /// </summary>
        public int MemoryIndex
        {
            get => this.memoryIndex;
            set
            {
                if (this.SetProperty(ref this.memoryIndex, value))
                {
                    // ShortLabel is computed from MemoryIndex, so a bound view only refreshes it
                    // when this notification is raised alongside the index change.
                    this.OnPropertyChanged(nameof(this.ShortLabel));
                }
            }
        }

        /// <summary>
        /// Gets the short label (single character) for the preset.
        /// </summary>
        public string ShortLabel => this.IsCustomPreset ? "☁" : (this.MemoryIndex + 1).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets or sets the label for the right side.
        /// </summary>
        public string? RightLabel
        {
            get => this.rightLabel;
            set
            {
                if (this.SetProperty(ref this.rightLabel, value))
                {
                    // SupportedSide, Label, ToolTip and IsEnabled are all derived from the two
                    // labels, so each one is re-announced whenever either label changes.
                    this.OnPropertyChanged(nameof(this.SupportedSide));
                    this.OnPropertyChanged(nameof(this.Label));
                    this.OnPropertyChanged(nameof(this.ToolTip));
                    this.OnPropertyChanged(nameof(this.IsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets the label for the left side.
        /// </summary>
        public string? LeftLabel
        {
            get => this.leftLabel;
            set
            {
                if (this.SetProperty(ref this.leftLabel, value))
                {
                    this.OnPropertyChanged(nameof(this.SupportedSide));
                    this.OnPropertyChanged(nameof(this.Label));
                    this.OnPropertyChanged(nameof(this.ToolTip));
                    this.OnPropertyChanged(nameof(this.IsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets the right, left, or combined label.
        /// </summary>
        public string? Label
        {
            get
            {
                // A memory that exists on only one ear always shows that ear's label, whichever
                // side is currently being viewed.
                if (this.SupportedSide == FittingSide.Left)
                {
                    return this.LeftLabel;
                }
                else if (this.SupportedSide == FittingSide.Right)
                {
                    return this.RightLabel;
                }

                if (this.CurrentSide == FittingSide.Left)
                {
                    return this.LeftLabel;
                }

                if (this.CurrentSide == FittingSide.Right)
                {
                    return this.RightLabel;
                }

                // When both ears have the memory and no single side is selected, one label is
                // shown only if the two are equal; otherwise null is returned, and ToolTip then
                // falls back to "right/left".
                return (this.LeftLabel != this.RightLabel) ? null : this.LeftLabel;
            }
        }

        /// <summary>
        /// Gets the supported side.
        /// </summary>
        public FittingSide SupportedSide
        {
            get
            {
                // A null label means the memory does not exist on that ear.
                if (this.LeftLabel != null && this.RightLabel != null)
                {
                    return FittingSide.Binaural;
                }
                else
                {
                    // When both labels are null this still reports Right, so a memory missing on
                    // both ears is treated as right-only.
                    return this.LeftLabel == null ? FittingSide.Right : FittingSide.Left;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current side.
        /// </summary>
        public FittingSide CurrentSide
        {
            get => this.currentSide;
            set
            {
                if (this.SetProperty(ref this.currentSide, value))
                {
                    this.OnPropertyChanged(nameof(this.Label));
                    this.OnPropertyChanged(nameof(this.ToolTip));
                    this.OnPropertyChanged(nameof(this.IsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the preset is created from a custom preset template.
        /// </summary>
        public bool IsCustomPreset
        {
            get => this.isCustomPreset;
            set
            {
                if (this.SetProperty(ref this.isCustomPreset, value))
                {
                    this.OnPropertyChanged(nameof(this.ShortLabel));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instrument supports the selected side.
        /// </summary>
        public bool IsEnabled => this.CurrentSide.IsSideIncluded(this.SupportedSide) || this.SupportedSide.IsSideIncluded(this.CurrentSide) || this.CurrentSide == FittingSide.Undefined;

        /// <summary>
        /// Gets the tool tip for memory selector.
        /// </summary>
        public string ToolTip => this.Label ?? this.RightLabel + "/" + this.LeftLabel;
    }
}
