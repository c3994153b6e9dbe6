/*
 * Holds a progress value bounded above by Maximum, its fraction and a status text, and mirrors the
 * value onto a WPF TaskbarItemInfo when taskbar access is allowed. Setting Value to 0 clears the
 * taskbar indicator; any other change sets Normal state with the fraction of Maximum. Taskbar
 * updates are marshalled to the TaskbarItemInfo's dispatcher, so the value can be set from any
 * thread.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Linq;
using System.Windows.Shell;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class ProgressViewModel : PropertyChangedViewModel
    {
        private const string AppId = "ProFitProcess-Taskbar";
        private readonly TaskbarItemInfo _taskBarItemInfo;
        private readonly ICanAccessTaskbar _canAccessTaskbarService;

        #region Private Variables
        private int _maximum;
        private int _value;
        private string _statusText;
        #endregion

        #region Constructor
        public ProgressViewModel(TaskbarItemInfo taskBarItemInfo, ICanAccessTaskbar  canAccessTaskbar = null, int maximum = 100)
        {
            _maximum = maximum;
            // Reset runs before the taskbar fields are assigned, so construction never touches the
            // taskbar.
            Reset();

            // The taskbar is used only if a service was given and reports access at construction;
            // a null service turns taskbar updates off for this instance.
            if (canAccessTaskbar?.IsTaskbarAccessible ?? false)
            {
                _taskBarItemInfo = taskBarItemInfo;
                _canAccessTaskbarService = canAccessTaskbar;
            }
        }
        #endregion

        #region Methods
        private void SetTaskbarProgress(int value)
        {
            // Access is checked again on each call, so a service that loses access stops further
            // updates.
            if ((_canAccessTaskbarService?.IsTaskbarAccessible ?? false) && _taskBarItemInfo != null)
            {
                // Invoke blocks the caller until the dispatcher thread has applied the change.
                _taskBarItemInfo.Dispatcher.Invoke(() =>
                {
                    _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    // Example: value 50 with Maximum 100 gives 0.5, the 0 to 1 range the taskbar
                    // expects.
                    _taskBarItemInfo.ProgressValue = value / (1d * Maximum);
                });
            }
        }

        private void SetTaskbarState(TaskbarItemProgressState state)
        {
            if ((_canAccessTaskbarService?.IsTaskbarAccessible ?? false) && _taskBarItemInfo != null)
            {
                _taskBarItemInfo.Dispatcher.Invoke(
                    () => _taskBarItemInfo.ProgressState = state);
            }
        }

        public void Reset()
        {
            Value = 0;
            StatusText = null;
        }
        #endregion

        #region Properties
        public int Maximum
        {
            get { return _maximum; }
            set
            {
                if (SetProperty(ref _maximum, value))
	            {
                    // The fraction depends on Maximum, so it is raised even when Value stays the
                    // same.
                    OnPropertyChanged(nameof(ValuePercent));
	            }
            }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                // Values above Maximum are clamped: setting 150 with Maximum 100 stores 100.
                // Nothing happens if the clamped value equals the current one.
                if (SetProperty(ref _value, Math.Min(value, Maximum)))
                {
                    if ( _value == 0 )
                    {
                        SetTaskbarState(TaskbarItemProgressState.None);
                    }
                    else
                    {
                        SetTaskbarProgress(_value);
                    }
                    
                    OnPropertyChanged(nameof(ValuePercent));
                }
            }
        }

        public double ValuePercent
        {
            // A fraction, not a percentage: Value 25 with Maximum 100 gives 0.25.
            get { return (double)Value / (double)Maximum; }
        }

        public string StatusText
        {
            get { return _statusText; }
            set { SetProperty(ref _statusText, value); }
        }
        #endregion
    }
}
