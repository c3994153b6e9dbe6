/*
 * An internal per-event counter keyed by an enum code, with increment, reset, and a decrement that
 * also reports the prior count.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IEnsSubscriptionCounter<T>
        where T: Enum
    {
        T EventCode { get; }

        int IncrementCount();

        int DecrementCount(out int previousCount);

        void ResetState();
    }
}
