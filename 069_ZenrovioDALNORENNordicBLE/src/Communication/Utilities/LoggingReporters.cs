using System;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    /// <summary>
    /// This reporter is a common type of IProgress implementation that passes
    /// through any `Report` calls onto one IProgress<T> implementation
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IReporter<T>
    {
        /// <summary>
        /// Cannot just use existing interface because we need to introduce overridable default
        /// implementations on register/remove mething
        /// </summary>
        /// <param name="progress"></param>
        void RegisterIProgress(IProgress<T> progress);

        /// <summary>
        /// Detaches a reporter added with RegisterIProgress.
        /// </summary>
        void RemoveIProgress(IProgress<T> progress);
    }

    /// <summary>
    /// Reporter that routes items by key; a consumer with acceptBroadcasts also gets items not
    /// aimed at its key.
    /// </summary>
    public interface IReporterKeyed<K, T> where K : IComparable<K>
    {
        /// <summary>
        /// Returns a bool so callers can tell whether registration took effect.
        /// </summary>
        bool RegisterIProgress(K key, IProgress<T> progress, bool acceptBroadcasts);
        bool RemoveIProgress(K key);

        /// <summary>
        /// Changes broadcast delivery for a key already registered.
        /// </summary>
        bool SetBroadcastFilter(K key, bool acceptBroadcasts);
    }

    /// <summary>
    /// Like IReporterKeyed but with plain callbacks in place of IProgress; K also needs IEquatable.
    /// </summary>
    public interface IOrderedReporterKeyed<K,T> where K : IComparable<K>, IEquatable<K>
    {
        bool RegisterCallback(K key, Action<T> progress, bool acceptBroadcasts);
        bool RemoveCallback(K key);

        bool SetBroadcastFilter(K key, bool acceptBroadcasts);
    }
}
