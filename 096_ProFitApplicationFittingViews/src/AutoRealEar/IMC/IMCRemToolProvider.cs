/*
 * Finds the installed Noah modules that expose an IMC server and support protocol number 2, and
 * wraps the supported ones in tool objects chosen by module name. StartScan does the work on a new
 * background thread and hands the finished list to ScanComplete, and only one scan thread exists
 * at a time. Stop does nothing.
 */
namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    using ProFit.OfficeSystem.Noah4;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    internal class IMCRemToolProvider : IRemToolProvider
    {
        /// <summary>
        /// When true, modules are wrapped even if IMCRemTool.IsOfficiallySupported rejects them. It
        /// is set once by the constructor and defaults to false.
        /// </summary>
        private bool AllowUnsupported { get; }

        private Thread _scanThread;
        private object _lockScanThread = new object(); // just a black lock object

        public IMCRemToolProvider(bool allowUnsupported = false)
        {
            this.AllowUnsupported = allowUnsupported;
        }

        public Action<IRemToolProvider, IEnumerable<RemTool>> ScanComplete { get; set; }

        public void StartScan()
        {
            lock (this._lockScanThread)
            {
                // A call made while a scan thread is still recorded is ignored and gets no
                // callback of its own. The running scan's ScanComplete covers it.
                if (this._scanThread == null)
                {
                    this._scanThread = new Thread(() =>
                    {
                        var tools = new List<RemTool>();
                        var modules = Noah4Root.Instance.Noah4.Modules.Where(m => m.IMCServer != null && m.Protocols.Any(p => p.Number == 2));
                        foreach (var module in modules)
                        {
                            if (this.AllowUnsupported || IMCRemTool.IsOfficiallySupported(module))
                            {
                                RemTool tool;
                                // Names must match exactly. A module that passes the support check
                                // but has a name not listed here is logged and skipped, rather
                                // than given a generic tool.
                                if (module.Name == "AvantREM")
                                {
                                    tool = new AvantREMTool(module);
                                }
                                else if (module.Name == "MedRx Studio")
                                {
                                    tool = new MedRxStudioTool(module);
                                }
                                else if (module.Name == "OTOsuite")
                                {
                                    tool = new OTOSuiteRemTool(module);
                                }
                                else if (module.Name == "Maestro")
                                {
                                    tool = new MaestroRemTool(module);
                                }
                                else if (module.Name == "Affinity Suite")
                                {
                                    tool = new AffinitySuiteTool(module);
                                }
                                else if (module.Name == "OtoPad")
                                {
                                    tool = new IMCRemTool(module);
                                }
                                else if (module.Name == "IMC Client Compliance Tester Module")
                                {
                                    tool = new IMCComplianceRemTool(module);
                                }
                                else
                                {
                                    AutoRealEarHelper.LogMessage("Module name not implemented; ignoring: " + module.Name);
                                    continue;
                                }

                                tools.Add(tool);
                            }
                        }

                        // The log names every module that matched the IMC filter, including those
                        // skipped above, so it can list more modules than the result holds.
                        var names = string.Join(", ", modules.Select(m => m.Name).ToArray());
                        AutoRealEarHelper.LogMessage(modules.Any() ?
                            "The following IMC measurement software modules are installed on this machine: " + names :
                            "There are no IMC measurement software modules installed on this machine.");

                        // Cleared before the callback, so a ScanComplete handler that calls
                        // StartScan again starts a fresh thread instead of being ignored.
                        this._scanThread = null;

                        // The callback runs on the scan thread, not on the caller's thread. With
                        // no handler set, the list is discarded.
                        this.ScanComplete?.Invoke(this, tools);
                    });
                    this._scanThread.Start();
                }
            }
        }

        public void Stop()
        {
        }
    }
}
