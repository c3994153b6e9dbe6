/*
 * Wraps one checkable menu command so that running it from here always passes the
 * UpperGraphsControl context, whatever parameter the caller supplies. IsEnabled is computed, so
 * Refresh raises its change notification.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM.Commands;
using PRINOZO.Common.Extensions;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    public class GraphDisplayItem : BaseNotifyPropertyChanged
    {
        public GraphDisplayItem(ICheckableButtonCommand command) : base()
        {
            Command = new WrappedCheckableButtonCommand<ICheckableButtonCommand>(
                command.ThrowIfNull(nameof(command)),
                executeOverride: _ => command.Execute(MenuItemCommandContext.UpperGraphsControl)
            );
        }

        public ICheckableButtonCommand Command { get; }

        /// <summary>
        /// Needs both availability and a true CanExecute for a null parameter.
        /// </summary>
        public bool IsEnabled => Command.IsAvailable
            && Command.CanExecute(null);

        public void Refresh()
        {
            OnPropertyChanged(nameof(IsEnabled));
        }
    }
}
