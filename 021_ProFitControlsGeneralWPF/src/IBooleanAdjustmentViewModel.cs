using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Adjustment with a two-state selection; SelectedPositionString is text for the current
    /// selection.
    /// </summary>
    public interface IBooleanAdjustmentViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// A value indicating whether the adjustment is active or not. 
        /// </summary>
        bool IsAdjustmentActive { get; }

        /// <summary>
        /// The name of the adjustment, usually used in UI.
        /// </summary>
        string Name { get; }

        bool IsEnabled { get; }
        /// <summary>
        /// Can be set directly or through SetIsSelectedCommand.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Preview state is separate from the committed selection.
        /// </summary>
        bool IsPreviewed { get; set; }

        string SelectedPositionString { get; }

        string ToolTip { get; }

        ICommand SetIsSelectedCommand { get; }
    }

}
