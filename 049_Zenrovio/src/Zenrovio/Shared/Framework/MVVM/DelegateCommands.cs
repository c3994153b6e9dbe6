using Shared.Framework.Components;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zenrovio.Shared.Framework.MVVM
{
    /// <summary>
    /// An async (non awaited) delegate command. Similar to AsyncCommand in MvvmLight 
    /// except that it can be executed when Command is disabled (if you wish by specifying UseIsExecutingInCanExecute = false).
    /// </summary>
    public class AsyncDelegateCommand : CommandBase
    {
        private readonly Func<object, Task> _execute;

        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// True from the start of Execute until the awaited task ends, whether it completes or
        /// throws. CanExecute reads it to block re-entry.
        /// </summary>
        private bool _isExecuting;

        public AsyncDelegateCommand(Func<object,Task> execute) : this(null, execute, null)
        {
        }

        public AsyncDelegateCommand(Func<object, Task> execute, Func<object, bool> canExecute) : this(null, execute, canExecute)
        {
        }

        /// <summary>
        /// Whether the Command will be be disabled when executing.
        /// </summary>
        public bool UseIsExecutingInCanExecute { get; set; } = true;

        public AsyncDelegateCommand(Dispatcher dispatcher, Func<object, Task> execute, Func<object, bool> canExecute = null) : base(dispatcher)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// This is async void, so the caller is not made to wait. Execute returns at the first
        /// await while the task keeps running.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                _isExecuting = true;
                // Raised before awaiting so bound controls disable before the work starts.
                FireCanExecuteChanged();
                await _execute(parameter);
            }
            finally
            {
                // Cleared in finally so a faulted task still re-enables the command.
                _isExecuting = false;
                FireCanExecuteChanged();
            }
        }

        public override bool CanExecute(object parameter)
        {
            // With UseIsExecutingInCanExecute false, a running execution does not block a second
            // one, and only the predicate decides.
            if (_isExecuting && UseIsExecutingInCanExecute)
            {
                return false;
            }

            return _canExecute == null || _canExecute(parameter);
        }
    }

    /// <summary>
    /// A command that contains a delegate to allow expressing the business logic with delegates, but expose it to the view as an WPF/MPF/Silverlight Command.
    /// This class cannot be inherited. 
    /// Copied and adapted from MvvmLight's CommandBase for a simple delegate command that can't handle all parameter conversions in the base class ('DoOnUiThread')
    /// but should be able to handle the UI thread safe invocation on it's own - by using CommandBase's DispatcherObject.
    /// As fallback it also works when no dispatcher is set.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        private Dispatcher _dispatcher;

        private WeakMulticastDelegate<EventHandler> _canExecuteChangedEvent;

        [WeakEvent(nameof(_canExecuteChangedEvent))]
        public event EventHandler CanExecuteChanged
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _canExecuteChangedEvent, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _canExecuteChangedEvent, value);
        }

        public abstract void Execute(object parameter);

        public abstract bool CanExecute(object parameter);

        protected CommandBase(Dispatcher dispatcher = null)
        {
            // Without an explicit dispatcher, the application's dispatcher is captured at
            // construction. All later notifications target that thread.
            _dispatcher = dispatcher ?? Application.Current.Dispatcher;
        }

        /// <summary>
        ///  Raises the CanExecuteChanged event.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            // When called off the dispatcher thread, the call is queued there asynchronously.
            // Handlers therefore always run on the dispatcher thread, possibly after this method
            // returns.
            if (_dispatcher.CheckAccess())
            {
                _canExecuteChangedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                _dispatcher.BeginInvoke(new Action(FireCanExecuteChanged), new object[] { });
            }
        }
    }

    /// <summary>
    /// A delegate based command that allows defining the things to run when executing this command and optionally the requirements
    /// for execution of the command, making it enabled / disabled.
    /// </summary>
    public class DelegateCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute) : this(null, execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute) : this(null, execute, canExecute)
        {
        }

        public DelegateCommand(Dispatcher dispatcher, Action<object> execute, Func<object,bool> canExecute = null) : base(dispatcher)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public override void Execute(object parameter)
        {
            _execute(parameter);
            // Raised only when a predicate exists. Without one, CanExecute is always true and
            // never changes.
            if (_canExecute != null)
            {
                FireCanExecuteChanged();
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }
    }

    /// <summary>
    ///  A delegate based command that allows defining the things to run when executing this command and optionally the requirements
    /// for execution of the command, making it enabled / disabled.
    /// Generic version.
    /// </summary>
    public class DelegateCommand<T> : CommandBase
    {
        private readonly Action<T> _execute;

        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this (null, execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute) : this(null, execute, canExecute)
        {
        }

        public DelegateCommand(Dispatcher dispatcher, Action<T> execute, Func<T, bool> canExecute = null) : base(dispatcher)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            // A null cannot convert to a value type, so the predicate is skipped and the command
            // is enabled only when it has no predicate. Nullable<T> counts as a value type here,
            // so null for int? takes this path too.
            if (typeof(T).IsValueType && parameter == null)
            {
                return _canExecute == null;
            }

            // The invariant culture makes conversion independent of UI culture. For example, the
            // string "5" becomes 5 for T = int.
            return (_canExecute == null || _canExecute((T)Convert.ChangeType(parameter, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture)));
        }

        public override void Execute(object parameter)
        {
            Type paramType = typeof(T);

            // Convert.ChangeType cannot target Nullable<T>, so a non-null value is converted to
            // the underlying type instead. For example, "3" becomes 3 for int?.
            if (paramType.IsGenericType && (paramType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) && parameter != null)
            {
                // nullable type, and parameter is non-null, so must be real value so get underlying type.
                paramType = Nullable.GetUnderlyingType(paramType);
            }

            _execute((T)Convert.ChangeType(parameter, paramType, CultureInfo.InvariantCulture));

            // Raised after every execution, unlike the non-generic command.
            FireCanExecuteChanged();
        }
    }

}
