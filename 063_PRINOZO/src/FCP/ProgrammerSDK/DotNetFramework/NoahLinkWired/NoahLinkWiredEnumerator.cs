/*
 * Discovers wired NOAHlink programmers. It gets the driver COM object, has it rescan on a
 * background thread while the caller waits for either completion or cancellation, then walks the
 * driver's channels and turns each available or connected one into a NoahLinkWiredProgrammerInfo.
 * The nested monitor and its worker thread share the driver object, a completion event and a
 * cancelled flag, and the driver object also serves as the lock. A cancelled scan returns an empty
 * array and reads no channels.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using NOAHlinkDRVLib;

namespace PRINOZO.FCP.ProgrammerSDK.DotNetFramework.NoahLinkWired
{
    public class NoahLinkWiredEnumerator
    {
        /// <summary>
        /// May be used to instantiate NOAHlinkDRVLib.NOAHlink instead of calling Activator.CreateInstance
        /// with the COM object guid.
        /// </summary>
        public Func<object> CreateNoahLinkInstance { get; set; }

        public NoahLinkWiredProgrammerInfo[] EnumerateNoahLinkProgrammers(ICategorizedLogger logger, CancellationToken cancellationToken)
        {
            var discovered = new List<NoahLinkWiredProgrammerInfo>();
            // When no factory is set, the null-conditional call gives null, and the next line
            // activates the COM class by its CLSID instead.
            var noah = (INOAHlink)CreateNoahLinkInstance?.Invoke();
            if (noah == null)
                noah = (NOAHlink)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("B68D3EA1-BC81-11D4-9D21-00D0B76688DD")));
            // Dispose closes the completion event as soon as Scan returns, before any channel is
            // read.
            using (var monitor = new NoahEnumerationMonitor(noah))
                if (!monitor.Scan(cancellationToken.WaitHandle))
                    return Array.Empty<NoahLinkWiredProgrammerInfo>();
            foreach (DGA_BT_DRVLib.INOAHlink_Ch channel in noah)
            {
                var connectStatus = (ConnectStatusEnum)channel.ConnectStatus;
                if (!(connectStatus == ConnectStatusEnum.csAvailable || connectStatus == ConnectStatusEnum.csConnected))
                    continue;

                logger.Info(string.Format(CultureInfo.InvariantCulture, "Discovered NoahLinkWired \"{0}\" ({1})", channel.Name, channel.SerialNo));
                var result = ComPortUtils.ParseComPortNumber(channel.BD_ADDR);
                var newInfo = new NoahLinkWiredProgrammerInfo(channel.Name, channel.SerialNo, result);
                // Contains relies on the info type's own equality, so a channel equal to one
                // already found is not added twice.
                if (!discovered.Contains(newInfo))
                    discovered.Add(newInfo);
            }
            return discovered.ToArray();
        }

        private class NoahEnumerationMonitor : IDisposable
        {
            private readonly INOAHlink _noah;
            private readonly ManualResetEvent _completedEvent = new ManualResetEvent(false);
            private bool _cancelled;

            public NoahEnumerationMonitor(INOAHlink noah)
            {
                _noah = noah;
            }

            public bool Scan(WaitHandle cancellationHandle)
            {
                var thread = new Thread(NoahEnumerateThreadProc) { IsBackground = true, Name = "Noahlink Wired Enumerator" };
                thread.Start(this);
                // WaitAny returns the lowest signalled index, so if cancellation and completion
                // are both set, index 0 wins and the scan counts as cancelled.
                var waitResult = WaitHandle.WaitAny(new[] { cancellationHandle, _completedEvent });
                if (waitResult == 0)
                {
                    lock (_noah)
                        _cancelled = true;
                    thread.Abort();
                    return false;
                }
                return true;
            }

            public void Dispose()
            {
                _completedEvent.Dispose();
            }

            private void NoahEnumerateThreadProc(object state)
            {
                _noah.Rescan();
                // The flag and the event are set under the same lock, so once Scan has seen
                // cancellation the worker never sets an event that Dispose may already have
                // closed.
                lock (_noah)
                    if (!_cancelled)
                        _completedEvent.Set();
            }
        }

    }
}
