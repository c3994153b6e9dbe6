using System.Collections.Generic;
using System.Linq;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Keeps the application's windows disabled while a window of another program (an office
    /// system's dialog) is shown modally over them. Begin and End calls nest: the windows are
    /// enabled again by the End that matches the first Begin.
    /// </summary>
    public class CustomWindowModalStateManager
    {
        private static CustomWindowModalStateManager _instance;

        private readonly List<System.Windows.Window> _disabledWindows = new List<System.Windows.Window>();
        private int _thirdPartyWindowCount;

        public static CustomWindowModalStateManager Instance => _instance ??= new CustomWindowModalStateManager();

        public void ShowThirdPartyWindowBegin()
        {
            if (_thirdPartyWindowCount++ > 0 || System.Windows.Application.Current == null)
            {
                return;
            }

            foreach (var window in System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().Where(w => w.IsEnabled))
            {
                window.IsEnabled = false;
                _disabledWindows.Add(window);
            }
        }

        public void ShowThirdPartyWindowEnd()
        {
            if (_thirdPartyWindowCount == 0 || --_thirdPartyWindowCount > 0)
            {
                return;
            }

            foreach (var window in _disabledWindows)
            {
                window.IsEnabled = true;
            }
            _disabledWindows.Clear();
        }
    }
}
