/*
 * Provides one shared entry for the remote programmer type. Its programmer object is set from
 * outside through UpdateProgrammer, and OpenProgrammerAsync opens that object with the configured
 * data path. Every instance compares equal, and the hash comes from a fixed key.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

public class RemoteProgrammerInformation : IRemoteProgrammerInformation
{
    private static RemoteProgrammerInformation _instance;
    private readonly IProgrammerRuntimeConfiguration _runtimeConfiguration;

    /// <summary>
    /// The provider is consulted only on the first call, and later calls ignore their argument and
    /// return the cached instance.
    /// </summary>
    public static RemoteProgrammerInformation GetInstance(IProgrammerRuntimeConfigurationProvider runtimeConfigurationProvider)
    {
        if (_instance is null)
        {
            _instance = new(runtimeConfigurationProvider.GetProgrammerRuntimeConfiguration(ProgrammerType.Remote));
        }

        return _instance;
    }

    private RemoteProgrammerInformation(IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
    {
        _runtimeConfiguration = runtimeConfiguration ?? new ProgrammerRuntimeConfiguration(TeldeLiaDataPath.CommonInstance);
    }

    /// <summary>
    /// Stays null until UpdateProgrammer is called, so OpenProgrammerAsync needs that call first.
    /// </summary>
    public IProgrammer Programmer { get; private set; }

    /// <summary>
    /// A constant key, so the hash code is the same for every instance.
    /// </summary>
    public string SerializedProgrammer => "RemoteFittingProgrammer_B729F6BD-259E-4615-B43B-AEDB425F79A3";
    public IProgrammerRuntimeConfiguration RuntimeConfiguration => _runtimeConfiguration;

    public ProgrammerType ProgrammerType => ProgrammerType.Remote;
    public string ProgrammerSubType => ProgrammerType.Name;

    public string DisplayName
    {
        get { return UITranslator.GetString(ProFitStringKeys.TeleHear); }
    }

    /// <inheritdoc />
    public string InvariantName
    {
        get { return "TeleHear"; }
    }

    public string ToolTip
    {
        get { return null; }
    }

    public string Port
    {
        get { return string.Empty; }
    }

    public bool IsWireless
    {
        get { return true; }
    }

    /// <summary>
    /// Any two instances are equal whatever programmer they hold, which agrees with the constant
    /// hash.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is RemoteProgrammerInformation;
    }

    public override int GetHashCode()
    {
        return SerializedProgrammer.GetHashCode();
    }

    public void UpdateProgrammer(IProgrammer programmer)
    {
        Programmer = programmer;
    }

    public Task<IProgrammerConnection> OpenProgrammerAsync(CancellationToken cancellationToken = default)
    {
        return Programmer.OpenAsync(RuntimeConfiguration.CommonDataPath, cancellationToken);
    }
}
