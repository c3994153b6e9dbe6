using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Client;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.FCP.Programmers.HiPro.DetectionStrategy
{
    /// <summary>
    /// Detects the HI-PRO either in this process or through the separate host process.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Programmers.HiPro.DetectionStrategy.IHiProDetectionStrategy" />
    internal class HiProDetectionStrategy : IHiProDetectionStrategy
    {
        /// <summary>
        /// Checks if the HI-PRO is physically attached, or not.
        /// </summary>
        public async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(ICategorizedLogger logger)
        {
            // Uses the same process setting as connection creation, so detection and connection
            // use the same host.
            if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
            {
                var proxyClient = await DotNetProxyClient.Instance.GetHiProAsync().ConfigureAwait(false);
                return await proxyClient.IsProgrammerRespondingAsync().ConfigureAwait(false);
            }
            return await HiProWrapper.IsProgrammerRespondingAsync(logger, null).ConfigureAwait(false);
        }
    }
}
