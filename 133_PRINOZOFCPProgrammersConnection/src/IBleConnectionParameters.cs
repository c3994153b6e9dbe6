/*
 * Connection interval, latency and supervision timeout for a Bluetooth LE link, comparable through
 * IEquatable.
 */
using System;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBleConnectionParameters : IEquatable<IBleConnectionParameters>
{
    double ConnectionInterval { get; }
    int Latency { get; }
    int SupervisionTimeout { get; }
}
