/*
 * Enqueues items tagged by Piccolo service; dequeuing and signaling come from the inherited queue
 * interface.
 */
using System;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public interface ISignalingPriorityQueue<T> : IDequeueOnlySignalingQueue<T>, IDisposable
    {
        void Enqueue(PiccoloServiceType service, T item);
    }
}
