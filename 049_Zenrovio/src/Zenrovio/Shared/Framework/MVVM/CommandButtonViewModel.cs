/*
 * Presents an IButtonCommand as a button view model whose caption, tooltip and availability are
 * read live from the command. If any override is supplied, the command is first wrapped in a
 * WrappedButtonCommand. The command's PropertyChanged notifications for those three properties are
 * re-raised from the view model so bindings refresh.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Zenrovio.Shared.Framework.MVVM
{
    public class CommandButtonViewModel<TCommand> : BaseNotifyPropertyChanged, IButtonViewModel where TCommand : IButtonCommand
    {
        // holds a reference to the final command (may or may not be wrapped)
        private readonly IButtonCommand _buttonCommand;

        public CommandButtonViewModel(TCommand command, string automationId = null, string captionOverride = null, Func<string> toolTipOverride = null, Func<bool> isAvailableOverride = null, Action<object> executeOverride = null, Func<object, bool> canExecuteOverride = null)
        {
            // An automation id alone needs no wrapper, since the view model stores it itself;
            // without overrides the command is used as is.
            if (captionOverride != null || toolTipOverride != null || isAvailableOverride != null || executeOverride != null || canExecuteOverride != null)
            {
                _buttonCommand = new WrappedButtonCommand<TCommand>(command, captionOverride, toolTipOverride, isAvailableOverride, executeOverride, canExecuteOverride);
            }
            else
            {
                _buttonCommand = command;
            }

            AutomationId = automationId;

            _buttonCommand.PropertyChanged += Command_PropertyChanged;
        }

        /// <summary>
        ///  If this is a wrapped command this will return the final wrapped command.
        /// </summary>
        public TCommand InnerCommand
        {
            get
            {
                // The commands created above are not generic and loose their type knowledge.
                // So we need a way to get back to the concrete type.

                ICommand cmd = Command;
                // Peels off each WrappedButtonCommand<TCommand> layer. A command wrapped twice, as
                // when an already wrapped command is passed in with overrides, is unwrapped to the
                // innermost one.
                while (cmd is WrappedButtonCommand<TCommand> wrappedCmd)
                {
                    cmd = wrappedCmd.InnerCommand;
                }

                // If the innermost command is not a TCommand, the default value (null for
                // reference types) is returned.
                return cmd is TCommand innerCommand ? innerCommand : default;
            }
        }

        public string Caption
        {
            get
            {
                return _buttonCommand.Caption;
            }
        }

        public string ToolTip
        {
            get
            {
                return _buttonCommand.ToolTip;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _buttonCommand.IsAvailable;
            }
        }

        public string AutomationId { get; }

        public ICommand Command
        {
            get
            {
                return _buttonCommand;
            }
        }

        private void Command_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three names are forwarded; any other name, including a null or empty one,
            // is dropped.
            if ((e.PropertyName == nameof(Caption)) ||
                (e.PropertyName == nameof(ToolTip)) ||
                (e.PropertyName == nameof(IsAvailable)))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }
    }

}
