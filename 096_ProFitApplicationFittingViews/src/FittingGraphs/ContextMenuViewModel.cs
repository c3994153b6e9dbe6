/*
 * Exposes five checkable commands for the graph context menu, each built from a command looked up
 * in the injected dictionary by its MenuItemCommand key, plus an IsAllowed flag. Every exposed
 * command is a wrapper that forwards to the original command with the graph context menu as its
 * context.
 */
using ProFit.Framework.Components;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Shared.Framework.MVVM.Commands;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    public class ContextMenuViewModel : BaseNotifyPropertyChanged
    {
        private bool _isAllowed = true;

        [ImportingConstructor]
        public ContextMenuViewModel(Dictionary<MenuItemCommand, ICheckableButtonCommand> menuItemCommands)
        {
            // Each lookup uses the dictionary indexer, so a missing key throws
            // KeyNotFoundException and construction fails.
            MulticurveCommand = CreateWrappedCheckableButtonCommand(menuItemCommands[MenuItemCommand.Multicurve]);
            SpeechCommand = CreateWrappedCheckableButtonCommand(menuItemCommands[MenuItemCommand.InputTypeSpeech]);
            SinusoidCommand =
                CreateWrappedCheckableButtonCommand(menuItemCommands[MenuItemCommand.InputTypeSinusoid]);
            DisplayInputCommand =
                CreateWrappedCheckableButtonCommand(menuItemCommands[MenuItemCommand.DisplayInput]);
            // The device gain entry is taken from the DisplayMaxStableGain key.
            DisplayDeviceGainCommand =
                CreateWrappedCheckableButtonCommand(menuItemCommands[MenuItemCommand.DisplayMaxStableGain]);
        }

        public ICheckableButtonCommand MulticurveCommand { get; }
        public ICheckableButtonCommand SpeechCommand { get; }
        public ICheckableButtonCommand SinusoidCommand { get; }
        public ICheckableButtonCommand DisplayInputCommand { get; }
        public ICheckableButtonCommand DisplayDeviceGainCommand { get; }

        public bool IsAllowed
        {
            get => _isAllowed;
            set => SetProperty(ref _isAllowed, value);
        }

        /// <summary>
        /// The lambda ignores its argument and always passes
        /// MenuItemCommandContext.GraphContextMenu, so the wrapped command can tell the call came
        /// from this menu.
        /// </summary>
        private WrappedCheckableButtonCommand<ICheckableButtonCommand> CreateWrappedCheckableButtonCommand(ICheckableButtonCommand command)
        {
            return new WrappedCheckableButtonCommand<ICheckableButtonCommand>(
                command,
                null,
                null,
                null,
                _ => command.Execute(MenuItemCommandContext.GraphContextMenu),
                null,
                null);
        }
    }
}
