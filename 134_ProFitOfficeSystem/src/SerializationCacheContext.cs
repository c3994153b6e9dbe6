/*
 * Remembers, until disposed, the token and info cached under each action id so that a later lookup
 * with the same id can reuse them. Each object cached, along with an info's parent and sibling
 * tokens, gets its CacheContext pointed at this context, and Dispose sets all of those back to
 * null. After disposal, every lookup and caching call throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem
{
    public class SerializationCacheContext : IDisposable
    {
        public SerializationCacheContext()
        {
        }

        /// <summary>
        /// Keys are compared by the key objects' own Equals and GetHashCode; a null key makes the
        /// Dictionary throw ArgumentNullException.
        /// </summary>
        private Dictionary<object, IOfficeSystemToken> ActionTokenCache { get;} = new Dictionary<object, IOfficeSystemToken>();
        private Dictionary<object, OfficeSystemInfo> ActionInfoCache { get;} = new Dictionary<object, OfficeSystemInfo>();
        /// <summary>
        /// The same object can appear more than once if it is cached repeatedly; Dispose then
        /// simply clears its context more than once.
        /// </summary>
        private List<ISerializationCacheable> AssociatedCacheables { get;} = new List<ISerializationCacheable>();

        private bool _disposed = false;

        /// <summary>
        /// Looks up a cached token by matching the uniqueActionId
        /// </summary>
        /// <param name="uniqueActionId"></param>
        /// <param name="token"></param>
        /// <returns>returns true if the cached token was found</returns>
        public bool TryGetTokenByActionId(object uniqueActionId, out IOfficeSystemToken token)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SerializationCacheContext");
            }
            return this.ActionTokenCache.TryGetValue(uniqueActionId, out token);
        }

        /// <summary>
        /// Looks up a cached info by matching the uniqueActionId
        /// </summary>
        /// <param name="uniqueActionId"></param>
        /// <param name="info"></param>
        /// <returns>returns true if the cached info was found</returns>
        public bool TryGetInfoByActionId(object uniqueActionId, out OfficeSystemInfo info)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SerializationCacheContext");
            }
            return this.ActionInfoCache.TryGetValue(uniqueActionId, out info);
        }

        /// <summary>
        /// A later call with the same id replaces the cached token, but the earlier token stays
        /// associated until Dispose.
        /// </summary>
        public void CacheActionToken(object uniqueActionId, IOfficeSystemToken token)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SerializationCacheContext");
            }
            this.ActionTokenCache[uniqueActionId] = token;
            Associate(token);
        }

        /// <summary>
        /// The info's token is cached under the same id, so TryGetTokenByActionId finds it too; a
        /// null info caches a null token under that id.
        /// </summary>
        public void CacheActionInfo(object uniqueActionId, OfficeSystemInfo info)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SerializationCacheContext");
            }

            this.ActionInfoCache[uniqueActionId] = info;
            CacheActionToken(uniqueActionId, info?.Token);
            if (info != null)
            {
                Associate(info);
                Associate(info.ParentToken);
                Associate(info.SiblingToken);
            }
        }

        /// <summary>
        /// Null is skipped, which covers an info without a parent or sibling token.
        /// </summary>
        private void Associate(ISerializationCacheable cacheableObj)
        {
            if (cacheableObj == null)
            {
                return;
            }

            this.AssociatedCacheables.Add(cacheableObj);
            cacheableObj.CacheContext = this;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only a true argument does anything, and the flag makes a repeated call a no-op;
        /// Dispose(false) changes nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if(!_disposed)
                {
                    _disposed = true;
                    foreach (var cacheable in this.AssociatedCacheables)
                    {
                        cacheable.CacheContext = null;
                    }
                }
            }
        }
    }
}
