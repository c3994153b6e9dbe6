/*
 * Decorates an IButtonCommand. Caption, tooltip and availability come from the overrides when
 * given and otherwise from the wrapped command, while execute and can-execute overrides are
 * handled by the WrappedCommand base. The wrapped command's PropertyChanged events are re-raised
 * with this wrapper as sender.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel;

namespace Zenrovio.Shared.Framework.MVVM
{
    public class WrappedButtonCommand<TCommand> : WrappedCommand, IButtonCommand where TCommand : IButtonCommand
    {
        /// <summary>
        /// A fixed string, unlike the tooltip and availability overrides, which are functions
        /// evaluated on every read.
        /// </summary>
        private readonly string _captionOverride;

        private readonly Func<bool> _isAvailableOverride;

        private readonly Func<string> _toolTipOverride;

        public WrappedButtonCommand(TCommand wrappedCommand, string captionOverride = null, Func<string> toolTipOverride = null, Func<bool> isAvailableOverride = null, Action<object>executeOverride = null, Func<object, bool> canExecuteOverride = null) : base(wrappedCommand, executeOverride, canExecuteOverride)
        {
            _captionOverride = captionOverride;
            _toolTipOverride = toolTipOverride;
            _isAvailableOverride = isAvailableOverride;

            // Override functions are not observed, so a change in what they return raises nothing
            // until the inner command raises PropertyChanged.
            wrappedCommand.PropertyChanged += WrappedCommand_PropertyChanged;
        }

        public new TCommand InnerCommand
        {
            get
            {
                // The cast holds because the constructor accepts only a TCommand.
                return (TCommand)base.InnerCommand;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _isAvailableOverride?.Invoke() ?? InnerCommand.IsAvailable;
            }
        }

        public string Caption
        {
            get
            {
                return _captionOverride ?? InnerCommand.Caption;
            }
        }

        public string ToolTip
        {
            get
            {
                return _toolTipOverride?.Invoke() ?? InnerCommand.ToolTip;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void WrappedCommand_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
