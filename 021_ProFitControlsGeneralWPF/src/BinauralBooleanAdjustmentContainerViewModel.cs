namespace ProFit.Controls.General.WPF
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProFit.Framework.Components;

/// <summary>
/// This is a helper class for changing views. It is needed, because page switching is done
/// with a properties of type <see cref="Object"/> and the selected side has to passed to the
/// page being switched to.
/// </summary>
public class BinauralBooleanAdjustmentContainerViewModel : INotifyPropertyChanged
{
    #region Properties

    /// <summary>
    /// Holds the side and adjustments passed along when switching pages.
    /// </summary>
    private FittingSide _CurrentSide;
    private FittingSide _SupportedSide;
    private IEnumerable<BinauralBooleanAdjustmentCompositeViewModel> _BooleanAdjustments; 

    /// <summary>
    /// Gets or sets the currently selected side.
    /// </summary> 
    public FittingSide CurrentSide
    {
        get => _CurrentSide;
        set
        {
            // Setters notify only on a real change.
            if (_CurrentSide == value) 
                return;
            
            _CurrentSide = value;
            OnPropertyChanged(nameof(CurrentSide));
        }
    }

    /// <summary>
    /// Gets or sets the supported side.
    /// </summary>
    public FittingSide SupportedSide
    {
        get => _SupportedSide;
        set
        {
            if (_SupportedSide == value) 
                return;
                
            _SupportedSide = value;
            OnPropertyChanged(nameof(SupportedSide));
        }
    }

    /// <summary>
    /// Gets or sets all the boolean adjustments.
    /// </summary>
    public IEnumerable<BinauralBooleanAdjustmentCompositeViewModel> BooleanAdjustments
    {
        get => _BooleanAdjustments;
        set
        {
            // Compared by reference, so changing the contents of the same collection raises no
            // notification.
            if (_BooleanAdjustments != value)
            {
                _BooleanAdjustments = value;
                OnPropertyChanged(nameof(BooleanAdjustments));
            }
        }
    }

    #endregion

    #region INotifyPropertyChanged implementation

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for the specified property name.
    /// </summary>
    /// <param name="propertyName"></param>
    private void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion
}
}
