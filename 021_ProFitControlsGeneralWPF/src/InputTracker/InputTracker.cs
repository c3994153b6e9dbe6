/*
 * Records whether the most recent mouse button press or key press came from the mouse or the
 * keyboard, but only while at least one tracking scope is open. Callers use the single shared
 * Instance, call AcquireInputTrackingScope and dispose the result when done. Scopes are counted
 * under a lock. The first scope registers class handlers for preview mouse-down and key-down on
 * UIElement, and nothing here removes them again. Closing the last scope only stops recording, and
 * LastInput keeps its last value.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Controls.General.WPF.InputTracker
{
    public class InputTracker : IInputTracker
    {
        /// <summary>
        /// The constructor is private, so this is the only instance and every scope shares its
        /// counter and flags.
        /// </summary>
        public static InputTracker Instance { get; } = new InputTracker();

        private class InputTrackingScope : IDisposable
        {
            private readonly InputTracker _inputTracker;
            private bool _disposed;

            public InputTrackingScope(InputTracker inputTracker)
            {
                _inputTracker = inputTracker.ThrowIfNull(nameof(inputTracker));
                
                // Register this context
                lock (_inputTracker._lock)
                {
                    // The count keeps tracking on until every scope is disposed; e.g. with two
                    // scopes open and one disposed the count is 1 and input is still recorded.
                    _inputTracker._activeContexts++;
                    if (!_inputTracker._handlersAttached)
                    {
                        _inputTracker.AttachHandlers();
                    }
                    _inputTracker._trackingEnabled = true;
                }
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                // This per-scope guard means a second Dispose of the same scope returns early
                // instead of lowering the shared count again.
                _disposed = true;

                lock (_inputTracker._lock)
                {
                    _inputTracker._activeContexts--;
                    if (_inputTracker._activeContexts == 0)
                    {
                        _inputTracker._trackingEnabled = false;
                    }
                }
            }
        }

        private int _activeContexts;
        /// <summary>
        /// Written only under the lock but read by the event handlers without it.
        /// </summary>
        private bool _trackingEnabled;
        /// <summary>
        /// Checked inside the lock so the class handlers are registered once and each input event
        /// sets LastInput once.
        /// </summary>
        private bool _handlersAttached;
        private readonly object _lock = new();

        private InputTracker()
        {
        }

        /// <summary>
        /// Holds the enum's default value until the first input is recorded and is not reset when
        /// tracking stops.
        /// </summary>
        public InputSource LastInput { get; private set; }

        public IDisposable AcquireInputTrackingScope()
        {
            return new InputTrackingScope(this);
        }

        private void AttachHandlers()
        {
            if (_handlersAttached)
            {
                return;
            }

            // A class handler runs for every UIElement instance, including ones created later, and
            // the framework offers no way to unregister it.
            EventManager.RegisterClassHandler(
                typeof(UIElement),
                UIElement.PreviewMouseDownEvent,
                new MouseButtonEventHandler(OnMouseInput));

            EventManager.RegisterClassHandler(
                typeof(UIElement),
                UIElement.PreviewKeyDownEvent,
                new KeyEventHandler(OnKeyboardInput));

            _handlersAttached = true;
        }

        private void OnMouseInput(object sender, MouseButtonEventArgs e)
        {
            // Only capture while a tracking scope is active
            if (_trackingEnabled)
            {
                LastInput = InputSource.Mouse;
            }
        }

        private void OnKeyboardInput(object sender, KeyEventArgs e)
        {
            if (_trackingEnabled)
            {
                LastInput = InputSource.Keyboard;
            }
        }
    }
}
