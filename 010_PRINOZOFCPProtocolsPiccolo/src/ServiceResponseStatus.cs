/*
 * Tracks one service's response: the payload bytes gathered so far, a task completed with a
 * snapshot of them, and request and communication timestamps kept under a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Thread-safe
    /// </summary>
    public class ServiceResponseStatus
    {
        private PiccoloServiceType _service;

        private DateTimeOffset _lastCommunicationTimestamp;
        private DateTimeOffset? _requestSentTimestamp;

        private readonly object _fieldsLock = new object();

        public List<byte> ActiveResponsePayloads { get; set; } = new List<byte>();

        /// <summary>
        /// Continuations run asynchronously, so code awaiting the task does not run on the thread
        /// that completes it.
        /// </summary>
        public TaskCompletionSource<byte[]> ResponseReceptionTask { get; set; } = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);

        public ServiceResponseStatus(PiccoloServiceType service)
        {
            _service = service;

            // Starts at construction time; RequestSentTimestamp stays null until it is set.
            _lastCommunicationTimestamp = DateTimeOffset.UtcNow;
        }

        public PiccoloServiceType Service => _service;

        public bool TryCompleteResponseReceptionTask()
        {
            // Copies the gathered bytes into a new array; returns false if the task has already
            // finished, leaving it unchanged.
            return ResponseReceptionTask.TrySetResult(ActiveResponsePayloads.ToArray());
        }

        public DateTimeOffset? RequestSentTimestamp
        {
            get { lock (_fieldsLock) return _requestSentTimestamp; }
            set { lock (_fieldsLock) _requestSentTimestamp = value;}
        }

        public DateTimeOffset LastRequestResponseCommunicationTimestamp
        {
            get { lock (_fieldsLock) return _lastCommunicationTimestamp; }
            set { lock (_fieldsLock) _lastCommunicationTimestamp = value; }
        }
    }
}
