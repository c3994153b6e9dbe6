// The proxy process that DotNetProxyClient (part 067) starts beside the program, with the client's process id as its only
// argument. It opens the two named pipes the client connects to, named after this process's id (commands and events),
// and runs the proxy's DotNetProxyCommandHandler on them until the client shuts it down, closes the pipe or exits. The
// handler hands each proxied programmer (SpeedPort, NOAHlink wired, HiPro) its own pipe, made by CreateStream.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Server;
using PRINOZO.FCP.ProgrammerSDK.DotNetFramework.NoahLinkWired;
using PRINOZO.FCP.ProgrammerSDK.Speedport;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using PRINOZO.FCP.Programmers.NoahLinkWired;

namespace PRINOZO.App.NetProxy
{
    public static class Program
    {
        private const string PipePrefix = "PRINOZO.App.NetProxy_";

        private static int Main(string[] args)
        {
            // Ends with the client, also while no pipe is connected yet.
            var client = Process.GetProcessById(int.Parse(args[0], CultureInfo.InvariantCulture));
            client.EnableRaisingEvents = true;
            client.Exited += (_, _) => Environment.Exit(0);

            var processId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
            var (_, commandStream, waitForCommands) = CreateStream(processId, null, false);
            var (_, eventStream, waitForEvents) = CreateStream(processId, null, true);
            waitForCommands();
            waitForEvents();

            var logger = Logger.Common().BindCategory("NetProxy");
            new DotNetProxyCommandHandler(ApplicationCache.Common,
                                          commandStream,
                                          CreateStream,
                                          () => SpeedPortProgrammer.Instance,
                                          () => SpeedPortProgrammer.Instance,
                                          () => new NoahLinkWiredEnumerator().EnumerateNoahLinkProgrammers(logger, CancellationToken.None)
                                              .Select(p => new PRINOZO.FCP.Programmers.NoahLinkWired.NoahLinkWiredProgrammerInfo(p.Name, p.SerialNumber, p.ComPort))
                                              .ToArray(),
                                          () => new NoahLinkI2C2Controller(),
                                          // The DSL I/O library's stand-in (stubs/DSLIOManaged): SPL thresholds and UCLs by its plain rule, the rest refused.
                                          () => new PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged.DslioManagedWrapper(),
                                          () => ConnectHiPro(logger),
                                          eventStream,
                                          message => logger.Debug(message),
                                          CancellationToken.None).Run();
            return 0;
        }

        /// <summary>
        /// The HiPro of one proxied instance, connected and initialized as the program does in process: out of process it
        /// calls no InitializeAsync of its own (HiProProgrammerConnection.CreateAsync).
        /// </summary>
        public static IHiProWrapper ConnectHiPro(ICategorizedLogger logger)
        {
            var hiPro = HiProWrapper.ConnectAsync(logger, null, 1).AwaitSynchronously();
            try
            {
                hiPro.InitializeAsync().AwaitSynchronously();
                return hiPro;
            }
            catch
            {
                hiPro.Dispose();
                throw;
            }
        }

        /// <summary>The server end of the pipe PRINOZO.App.NetProxy_{process id}[_{name}][_Events].</summary>
        private static (string StreamName, Stream Stream, Action WaitForConnection) CreateStream(string processId, string name, bool forEvents)
        {
            var pipeName = PipePrefix + processId + (name == null ? "" : "_" + name) + (forEvents ? "_Events" : "");
            var stream = new NamedPipeServerStream(pipeName, forEvents ? PipeDirection.Out : PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return (pipeName, stream, stream.WaitForConnection);
        }
    }
}
