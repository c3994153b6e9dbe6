/*
 * Adds a checked state to the wrapped button command. IsChecked comes from the optional override
 * function when one is given, and otherwise from the wrapped command; everything else follows the
 * base wrapper.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;

namespace Shared.Framework.MVVM.Commands
{
    public class WrappedCheckableButtonCommand<TCommand> : WrappedButtonCommand<TCommand>, ICheckableButtonCommand where TCommand : ICheckableButtonCommand
    {
        private readonly Func<bool> _isCheckedOverride;

        public WrappedCheckableButtonCommand(TCommand wrappedCommand, string captionOverride = null, Func<string> toolTipOverride = null, Func<bool> isAvailableOverride = null, Action<object> executeOverride = null, Func<object, bool> canExecuteOverride = null, Func<bool> isCheckedOverride = null) : base(wrappedCommand, captionOverride, toolTipOverride, isAvailableOverride, executeOverride, canExecuteOverride)
        {
            _isCheckedOverride = isCheckedOverride;
        }

        public bool IsChecked 
        {
            get
            {
                // With no override, ?.Invoke() yields null, so ?? falls back to the inner
                // command's value.
                return _isCheckedOverride?.Invoke() ?? InnerCommand.IsChecked;
            }
        }
    }
}
