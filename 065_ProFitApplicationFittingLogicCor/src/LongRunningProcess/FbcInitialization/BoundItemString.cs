/*
 * Pairs an item with a display string. Equality and hashing look only at the item, and ToString
 * gives the string.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;

public class BoundItemString<T>(T item, string stringValue) : IEquatable<T>
{
    public T Item { get; } = item;
    public string StringValue { get; } = stringValue;

    public override bool Equals(object obj)
    {
        return obj is BoundItemString<T> other && EqualityComparer<T>.Default.Equals(Item, other.Item);
    }

    public bool Equals(T other)
    {
        // This resolves to the static object.Equals, so it compares against a bare item, not
        // another wrapper.
        return Equals(Item, other);
    }

    public override int GetHashCode()
    {
        return -979861770 + EqualityComparer<T>.Default.GetHashCode(Item);
    }

    public override string ToString()
    {
        return StringValue;
    }
}
