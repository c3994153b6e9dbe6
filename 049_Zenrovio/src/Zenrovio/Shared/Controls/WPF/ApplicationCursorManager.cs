using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// The application's cursor as a stack of cursor requests: the latest request shows, and
    /// restoring from a request removes it (and any set after it), so nested busy sections unwind in
    /// order. The cursor shows through Mouse.OverrideCursor on the UI thread.
    /// </summary>
    public static class ApplicationCursorManager
    {
        private static readonly object _lock = new object();
        private static readonly List<CursorType> _cursors = new List<CursorType>();

        /// <summary>
        /// The cursor showing now; Normal when no request is open.
        /// </summary>
        public static CursorType CurrentCursor
        {
            get
            {
                lock (_lock)
                {
                    return _cursors.Count == 0 ? CursorType.Normal : _cursors[_cursors.Count - 1];
                }
            }
        }

        public static void SetCursor(CursorType cursorType)
        {
            lock (_lock)
            {
                _cursors.Add(cursorType);
            }

            Apply();
        }

        /// <summary>
        /// The latest request already shows over all those before it, so OverrideAll sets the
        /// cursor as SetCursor(cursorType) does.
        /// </summary>
        public static void SetCursor(CursorType cursorType, CursorBehavior behavior)
        {
            SetCursor(cursorType);
        }

        /// <summary>
        /// With preventNesting, a request of the type already showing is not added again, so one
        /// RestoreFromCursor removes it.
        /// </summary>
        public static void SetCursor(CursorType cursorType, bool preventNesting)
        {
            if (preventNesting && CurrentCursor == cursorType)
            {
                return;
            }

            SetCursor(cursorType);
        }

        /// <summary>
        /// Removes the latest request of this type and every request made after it; a type that
        /// was never set changes nothing.
        /// </summary>
        public static void RestoreFromCursor(CursorType cursorType)
        {
            lock (_lock)
            {
                var index = _cursors.LastIndexOf(cursorType);
                if (index < 0)
                {
                    return;
                }

                _cursors.RemoveRange(index, _cursors.Count - index);
            }

            Apply();
        }

        /// <summary>
        /// Sets the cursor until the returned object is disposed.
        /// </summary>
        public static IDisposable SetDisposableCursor(CursorType cursorType)
        {
            SetCursor(cursorType);
            return new CursorRestorer(cursorType);
        }

        public static IDisposable SetToWaitCursor()
        {
            return SetDisposableCursor(CursorType.Wait);
        }

        /// <summary>
        /// A copy of the open requests, for RestoreSavedCursorState.
        /// </summary>
        public static object SaveCursorState()
        {
            lock (_lock)
            {
                return _cursors.ToArray();
            }
        }

        public static void RestoreSavedCursorState(object cursorState)
        {
            if (!(cursorState is CursorType[] saved))
            {
                return;
            }

            lock (_lock)
            {
                _cursors.Clear();
                _cursors.AddRange(saved);
            }

            Apply();
        }

        /// <summary>
        /// The WPF cursor shown for a request; null lets each element show its own.
        /// </summary>
        public static Cursor ToCursor(CursorType cursorType)
        {
            switch (cursorType)
            {
                case CursorType.Normal:
                    return null;
                case CursorType.Busy:
                case CursorType.BusyCursor:
                case CursorType.ApplicationBusy:
                case CursorType.NetworkBusy:
                case CursorType.LongTask:
                    return Cursors.AppStarting;
                default:
                    return Cursors.Wait;
            }
        }

        private static void Apply()
        {
            var cursor = ToCursor(CurrentCursor);
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            if (dispatcher.CheckAccess())
            {
                Mouse.OverrideCursor = cursor;
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => Mouse.OverrideCursor = ToCursor(CurrentCursor)));
            }
        }

        private sealed class CursorRestorer : IDisposable
        {
            private CursorType? _cursorType;

            public CursorRestorer(CursorType cursorType)
            {
                _cursorType = cursorType;
            }

            public void Dispose()
            {
                if (_cursorType.HasValue)
                {
                    RestoreFromCursor(_cursorType.Value);
                    _cursorType = null;
                }
            }
        }
    }
}
