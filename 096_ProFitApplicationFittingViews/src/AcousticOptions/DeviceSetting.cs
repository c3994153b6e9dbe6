/*
 * Holds one ear's entry in a row, which is either a fixed text Value or an option adjustment, and
 * derives HasAdjustment and IsVisible from them. Setting Adjustment moves the IsEnabled
 * subscription from the old object to the new one. That way IsVisible notifications always follow
 * the current adjustment.
 */
using System;
using System.ComponentModel;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AcousticOptions;

public class DeviceSetting : PropertyChangedViewModel
{
    #region Members
    private string _value;
    private IOptionAdjustmentViewModel _adjustment;
    #endregion Members

    #region Constructors

    public DeviceSetting()
    {
    }

    #endregion Constructors

    #region Public Properties

    public string Value
    {
        get => _value;
        set
        {
            // The dependent properties are notified only when SetProperty reports a change.
            if (SetProperty(ref _value, value, nameof(Value)))
            {
                OnPropertyChanged(nameof(HasAdjustment));
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }

    /// <summary>
    /// Example: Value "x" with no adjustment makes both HasAdjustment and IsVisible true. A null
    /// Value with a disabled adjustment makes HasAdjustment true but IsVisible false.
    /// </summary>
    public bool HasAdjustment => _value != null || _adjustment != null;

    public bool IsVisible => _value != null || (_adjustment?.IsEnabled ?? false);

    public IOptionAdjustmentViewModel Adjustment
    {
        get => _adjustment;
        set
        {
            // The old adjustment is captured before SetProperty overwrites the field, so its
            // handler can still be detached.
            var old = _adjustment;
            if (SetProperty(ref _adjustment, value, nameof(Adjustment)))
            {
                if (old is INotifyPropertyChanged oldClass)
                {
                    oldClass.PropertyChanged -= OnAdjustmentPropertyChanged;
                }

                if (value != null)
                {
                    if (value is INotifyPropertyChanged newClass)
                    {
                        newClass.PropertyChanged += OnAdjustmentPropertyChanged;
                    }
                    else
                    {
                        // A non-null adjustment must implement INotifyPropertyChanged, because
                        // IsVisible depends on its IsEnabled changes.
                        throw new Exception("The enabled property could not be bound");
                    }
                }
                OnPropertyChanged(nameof(HasAdjustment));
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
    #endregion Public Properties

    #region Private Methods
    void OnAdjustmentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only IsEnabled matters, since HasAdjustment does not depend on it. So only IsVisible is
        // raised.
        if (e.PropertyName == nameof(IOptionAdjustmentViewModel.IsEnabled))
        {
            OnPropertyChanged(nameof(IsVisible));
        }
    }
    #endregion Private Methods
}
