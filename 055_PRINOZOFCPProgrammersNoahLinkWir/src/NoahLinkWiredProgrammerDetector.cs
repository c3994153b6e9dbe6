using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Client;
using PRINOZO.FCP.ProgrammerSDK.DotNetFramework.NoahLinkWired;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
  /// <summary>
  /// Finds the NOAHlink programmers the NOAHlink driver lists as available or connected.
  /// </summary>
  public class NoahLinkWiredProgrammerDetector : ProgrammerHardwareDetector<NoahLinkWiredProgrammer>
  {
    private readonly NoahLinkWiredEnumerator _enumerator;

    public NoahLinkWiredProgrammerDetector() : this(new NoahLinkWiredEnumerator())
    {
    }

    /// <summary>
    /// Uses the given enumerator, whose <see cref="NoahLinkWiredEnumerator.CreateNoahLinkInstance"/> may hand in the driver.
    /// </summary>
    public NoahLinkWiredProgrammerDetector(NoahLinkWiredEnumerator enumerator)
    {
      _enumerator = enumerator;
    }

    public override bool IsComponentSupportedFor(ProgrammerHardwareDetectionContext context)
    {
      return context.CommunicationMethods.HasFlag(ProgrammerCommunicationMethods.Wired) ||
             context.ProgrammerTypes.Contains(ProgrammerType.NoahlinkWired);
    }

    public override async Task<NoahLinkWiredProgrammer[]> DiscoverHardwareProgrammersAsync(ICategorizedLogger logger, ICommonDataPath commonDataPath, CancellationToken cancellationToken = default)
    {
      // Out of process the proxy host enumerates; in process the driver is asked directly.
      if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
      {
        var infos = await DotNetProxyClient.Instance.EnumerateNoahlinkWiredProgrammersAsync().ConfigureAwait(false);
        return infos.Select(info => new NoahLinkWiredProgrammer(info.Name, info.SerialNumber, info.ComPort)).ToArray();
      }

      var found = await Task.Run(() => _enumerator.EnumerateNoahLinkProgrammers(logger, cancellationToken), cancellationToken).ConfigureAwait(false);
      return found.Select(info => new NoahLinkWiredProgrammer(info.Name, info.SerialNumber, info.ComPort)).ToArray();
    }
  }
}
