/*
 * Holds a fixed list of session wrappers built once from the proxy's sessions, in the same order,
 * and offers count and indexed access.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;
using ModuleApiProxyLib;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
    [SupportedOSPlatform("windows")]
    class Noah4ZendavexSessions : ISessions
    {
        private readonly List<ISession> _sessions = new List<ISession>();
         public Noah4ZendavexSessions(INoah4ZendavexApi apiInstance, IReadOnlyList<Session> sessions)
        {
            foreach (var session in sessions)
            {
                _sessions.Add(new Noah4ZendavexSession(apiInstance, session ));
            }
        }

        public int Count => _sessions.Count;

        /// <summary>
        /// Indexes follow List&lt;T&gt; rules, so an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ISession GetSession(int index)
        {
           return _sessions[index];
        }


        /// <summary>
        /// Always true, even when the list is empty.
        /// </summary>
        public bool IsSet()
        {
            return true;
        }
    }
}
