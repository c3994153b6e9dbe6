/*
 * Represents one row of left and right device settings and works out one visibility for the whole
 * row, recalculating it whenever either side's adjustment or visibility changes. The constructor
 * subscribes to PropertyChanged on both settings, and Dispose removes those handlers. While
 * subscribed, the settings keep a reference to the row, so Dispose must be called when the row is
 * thrown away. Label, tooltip, part name and the read-only flag are plain notifying properties.
 */
using System;
using System.ComponentModel;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AcousticOptions;

public class AdjustmentSetting : PropertyChangedViewModel, IDisposable
{
    #region Members

    private string _partName;
    private string _label;
    private string _toolTip;
    private readonly bool _isAlwaysVisible;
    private bool _readOnly;

    #endregion Members

    #region Constructors

    public AdjustmentSetting(DeviceSetting leftSetting, DeviceSetting rightSetting, bool isAlwaysVisible = false, bool isMirrorable = false)
    {
        LeftSetting = leftSetting;
        RightSetting = rightSetting;

        // Either side may be null, for example when only one ear has the setting. Null sides are
        // skipped here and in Dispose.
        if (leftSetting != null)
        {
            leftSetting.PropertyChanged += OnDeviceSettingChanged;
        }

        if (rightSetting != null)
        {
            rightSetting.PropertyChanged += OnDeviceSettingChanged;
        }

        _isAlwaysVisible = isAlwaysVisible;
        IsMirrorable = isMirrorable;
    }

    #endregion Constructors

    #region IDisposable Members

    public void Dispose()
    {
        if (LeftSetting != null)
        {
            LeftSetting.PropertyChanged -= OnDeviceSettingChanged;
        }

        if (RightSetting != null)
        {
            RightSetting.PropertyChanged -= OnDeviceSettingChanged;
        }
    }

    #endregion IDisposable Members

    #region Property Change Handlers

    private void OnDeviceSettingChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only Adjustment and IsVisible changes are passed on, because only they can change this
        // row's IsVisible. A change to an adjustment's IsEnabled arrives here as the setting's
        // IsVisible notification.
        if (e.PropertyName == nameof(DeviceSetting.Adjustment) || e.PropertyName == nameof(DeviceSetting.IsVisible))
        {
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    #endregion Property Change Handlers

    #region Properties

    public string PartName
    {
        get => _partName;
        set => SetProperty(ref _partName, value, nameof(PartName));
    }

    public string Label
    {
        get => _label;
        set => SetProperty(ref _label, value, nameof(Label));
    }

    public string ToolTip
    {
        get => _toolTip;
        set => SetProperty(ref _toolTip, value, nameof(ToolTip));
    }

    /// <summary>
    /// The row is visible if the constructor forced it, or if either side has an enabled
    /// adjustment. A null side or null adjustment counts as false. Example: not forced, left null,
    /// right adjustment disabled gives false. A side's fixed Value is not taken into account here.
    /// </summary>
    public bool IsVisible => _isAlwaysVisible || (LeftSetting?.Adjustment?.IsEnabled ?? false) || (RightSetting?.Adjustment?.IsEnabled ?? false);

    public DeviceSetting LeftSetting { get; }

    public DeviceSetting RightSetting { get; }

    /// <summary>True if a change on one ear may be mirrored to the other (the controller names it per row).</summary>
    public bool IsMirrorable { get; }

    public bool ReadOnly
    {
        get => _readOnly;
        set => SetProperty(ref _readOnly, value, nameof(ReadOnly));
    }
    #endregion Properties
}
