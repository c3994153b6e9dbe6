using System;
using System.ComponentModel;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Same as IBooleanAdjustmentViewModel, but IsSelected may be null, so a third undecided or
    /// mixed state can be shown.
    /// </summary>
    public interface INullableBooleanAdjustmentViewModel : INotifyPropertyChanged, IDisposable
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
        bool? IsSelected { get; set; }

        bool IsPreviewed { get; set; }

        string ToolTip { get; }

        ICommand SetIsSelectedCommand { get; }
    }

}
