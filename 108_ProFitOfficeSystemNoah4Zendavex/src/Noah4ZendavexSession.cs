/*
 * Wraps one proxy session as an ISession, copying its creation date and wrapping its action list
 * once at construction.
 */
using System;
using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;
using ModuleApiProxyLib;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
    [SupportedOSPlatform("windows")]
    class Noah4ZendavexSession : ISession
    {
        public Noah4ZendavexSession(INoah4ZendavexApi apiInstance, Session session)
        {
            CreateDate = session.CreateDate;
            Actions = new Noah4ZendavexActions(apiInstance, session.Actions);
        }
        public IActions Actions { get; }

        public DateTime CreateDate { get; }

        /// <summary>
        /// Always true, unlike the patient wrapper, which reports whether a proxy patient was
        /// supplied.
        /// </summary>
        public bool IsSet()
        {
            return true;
        }
    }
}
