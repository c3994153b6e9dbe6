/*
 * Marks a service active on the status notifier, then runs the wrapped action on the thread pool
 * without awaiting it. Start never marks the service inactive, and exceptions thrown by the action
 * are not observed here.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class SignalingTask
    {
        private readonly Action _wrappedTask;
        private readonly PiccoloServiceType _service;
        private readonly IStatusNotifier _notifier;

        public SignalingTask(IStatusNotifier notifier, PiccoloServiceType service, Action wrappedTask)
        {
            _service = service;
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _wrappedTask = wrappedTask.ThrowIfNull(nameof(wrappedTask));
        }

        public void Start()
        {
            _notifier.MarkAsActive(_service);
            _ = Task.Run(() => _wrappedTask?.Invoke());
        }
    }
}
