/*
 * Finds attached Speedport programmers by asking the SDK for its list of device names and turning
 * each one into a logged SpeedportProgrammer. The SDK is reached through the out-of-process proxy
 * or, in-process, through a small adapter that presents the SDK singleton as a proxy. The rest of
 * the method is therefore the same either way. IsComponentSupportedFor decides whether a detection
 * context should use this detector.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using YAXLib;

namespace PRINOZO.FCP.Programmers.SpeedPort
{
    public class SpeedportProgrammerDetector : ProgrammerHardwareDetector<SpeedportProgrammer>
    {
        public async override Task<SpeedportProgrammer[]> DiscoverHardwareProgrammersAsync(ICategorizedLogger logger, PRINOZO.Common.ComponentFramework.Data.ICommonDataPath commonDataPath, CancellationToken cancellationToken = default(CancellationToken))
        {
            PRINOZO.Common.NetProxyInterface.Speedport.Client.ISpeedportProxy speedport;
            if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
            {
                var proxy = (await DotNetProxyClient.Instance.GetSpeedportAsync().ConfigureAwait(false));
                speedport = proxy;
            }
            else
            {
                speedport = new RealSpeedportProgrammerProxy();
            }

            // The SDK list is read on a pool thread, and cancellation only applies before that
            // work starts. Cast<string> is lazy, so a non-string entry throws InvalidCastException
            // during the loop below rather than here.
            var deviceFileNames = (await Task.Run(() =>
            {
                return speedport.Programmer.GetProgrammers;
            }, cancellationToken).ConfigureAwait(false)).Cast<string>();

            var deviceFiles = new List<SpeedportProgrammer>();
            foreach (var eachDeviceFileName in deviceFileNames)
            {
                logger.Info(string.Format(CultureInfo.InvariantCulture, "Discovered Speedport programmer at {0}", eachDeviceFileName));
                deviceFiles.Add(new SpeedportProgrammer(eachDeviceFileName));
            }

            // An empty SDK list gives an empty array, not null.
            return deviceFiles.ToArray();
        }

        /// <summary>
        /// Fills both properties from the one SDK singleton, matching the in-process branch of
        /// CreateAsync.
        /// </summary>
        class RealSpeedportProgrammerProxy : PRINOZO.Common.NetProxyInterface.Speedport.Client.ISpeedportProxy
        {
            public RealSpeedportProgrammerProxy()
            {
                Programmer = ProgrammerSDK.Speedport.SpeedPortProgrammer.Instance;
                I2CProtocol = ProgrammerSDK.Speedport.SpeedPortProgrammer.Instance;
            }

            public ProgrammerSDK.Speedport.Interfaces.ISpeedPortProgrammer Programmer { get; }

            public ProgrammerSDK.Speedport.Interfaces.II2CProtocol I2CProtocol { get; }
        }

        public override bool IsComponentSupportedFor(ProgrammerHardwareDetectionContext context)
        {
            // Either condition alone is enough: the Wired communication flag, or the context
            // naming this programmer type.
            return context.CommunicationMethods.HasFlag(ProgrammerCommunicationMethods.Wired) || context.ProgrammerTypes.Contains(SpeedportProgrammer.ProgrammerTypeName);
        }
    }
}
