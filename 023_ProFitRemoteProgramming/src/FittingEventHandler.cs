using System;
using ProFit.RemoteProgramming.Interfaces;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Serialization;
using ProFit.RemoteProgramming.Serialization.Messages.Factories;
using IFittingMessageHandler = ProFit.RemoteProgramming.Interfaces.IFittingMessageHandler;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Class that handles the basic fitting event processing.
    /// </summary>
    public class FittingEventHandler : IFittingEventHandler
    {
        private readonly IFittingMessageHandler _fittingMessageHandler;
        private readonly ICloudPresetsManager _cloudPresetManager;
        private readonly IMessageWithNewMemoryNameFactory _messageWithNewMemoryNameFactory;
        private bool _isDisposed;

        /// <summary>
        /// Creates the FittingEventHander exposed so unit tests can be done
        /// </summary>
        /// <param name="fittingMessageHandler">Fitting message handler</param>
        /// <param name="cloudPresetManager">Cloud preset Manager</param>
        /// <param name="messageWithNewMemoryNameFactory">Message With New MEmory Factory</param>
        internal FittingEventHandler(IFittingMessageHandler fittingMessageHandler, ICloudPresetsManager cloudPresetManager,
            IMessageWithNewMemoryNameFactory messageWithNewMemoryNameFactory = null)
        {
            // Both collaborators are required; the memory name message factory alone may be
            // omitted and then falls back to the default factory.
            _fittingMessageHandler = fittingMessageHandler.ThrowIfNull(nameof(fittingMessageHandler));
            _messageWithNewMemoryNameFactory = messageWithNewMemoryNameFactory ?? new MessageWithNewMemoryNameFactory();

            _cloudPresetManager = cloudPresetManager.ThrowIfNull(nameof(cloudPresetManager));
            // The subscription made here is the only one, and Dispose removes it; without Dispose
            // the preset manager keeps this handler alive.
            _cloudPresetManager.CurrentPresetNameChanged += CloudPresetManagerCurrentPresetNameChangedEventHandler;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup connection events.
        /// </summary>
        /// <param name="disposing">Indicates whether called from the Dispose method or the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops, so the event is unsubscribed at most once.
            if (_isDisposed)
            {
                return;
            }

            // The event is only detached on the explicit Dispose path, since the finalizer path
            // must not touch other managed objects.
            if (disposing)
            {
                _cloudPresetManager.CurrentPresetNameChanged -= CloudPresetManagerCurrentPresetNameChangedEventHandler;
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Cloud preset name changed event handler. Sends a Selected Memorn Name Changed message to Remote App.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="eventArgs"><see cref="CurrentPresetNameChangedEventArgs"/> with event state information.</param>
        private async void CloudPresetManagerCurrentPresetNameChangedEventHandler(object sender, CurrentPresetNameChangedEventArgs eventArgs)
        {
            // Every preset name change is reported with no error, using the local side message
            // type for any parent.
            var messageType = FittingMessageTypeFactory.Common.GetMessageType(ParentType.Any, MessageSide.Local, FittingEventType.SelectedMemoryNameChanged);
            var messageWithNewMemoryName = _messageWithNewMemoryNameFactory.CreateMessageWithNewMemoryName(messageType, eventArgs.NewPresetName, FittingErrorType.None);
            // Fire and forget from an async void handler: the preset manager does not wait for the
            // send, and an exception here is not returned to the raiser.
            await _fittingMessageHandler.SendMessageWithoutResponseAsync(messageWithNewMemoryName).ConfigureAwait(false);
        }
    }
}
