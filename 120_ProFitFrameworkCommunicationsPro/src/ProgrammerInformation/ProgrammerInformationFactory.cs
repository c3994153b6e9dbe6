/*
 * Turns either a saved programmer record or a live programmer into the matching
 * programmer-information subclass, chosen by comparing type strings. Each call first asks the
 * optional provider for a runtime configuration for that type. A null configuration lets the
 * subclass fall back to a default. Only some types receive the discovery service, and those types
 * are later reopened by rediscovery. An unrecognised type gives null.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Programmers.SpeedPort;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

public class ProgrammerInformationFactory : IProgrammerInformationFactory
{
    /// <summary>
    /// When no provider is given, every configuration passed on is null.
    /// </summary>
    private IProgrammerRuntimeConfigurationProvider? _runtimeConfigurationProvider;
    private readonly IProgrammerDiscovery _discovery;

    public ProgrammerInformationFactory(IProgrammerDiscovery discovery, IProgrammerRuntimeConfigurationProvider? runtimeConfigurationProvider = null)
    {
        _discovery = discovery.ThrowIfNull(nameof(discovery));
        _runtimeConfigurationProvider = runtimeConfigurationProvider;
    }

    public IProgrammerInformation? GetProgrammerInformation(ISavedProgrammer savedProgrammer)
    {
        // The type is rebuilt from the stored string so that the provider and the comparisons
        // below can use it.
        var type = new ProgrammerType(savedProgrammer.ProgrammerType);
        var runtimeConfiguration = _runtimeConfigurationProvider?.GetProgrammerRuntimeConfiguration(type);

        var typeString = (string)type;

        if (typeString == (string)ProgrammerType.ZenvaTec)
        {
            // ZenvaTec is built without the saved serialized data, and a configuration of any
            // other type becomes null through the cast.
            return new ZenvaTecProgrammerInformation(runtimeConfiguration as ZenvaTecRuntimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.Bluegiga)
        {
            // Every branch below except the first rebuilds its programmer by deserializing the
            // saved text with the type's detector.
            return new BluegigaProgrammerInformation(savedProgrammer.SerializedData, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.NoahlinkWireless)
        {
            return new NoahlinkWireless1ProgrammerInformation(savedProgrammer.SerializedData, _discovery, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.NoahlinkWireless2)
        {
            return new NoahlinkWireless2ProgrammerInformation(savedProgrammer.SerializedData, _discovery, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.Speedport)
        {
            return new SpeedportProgrammerInformation(savedProgrammer.SerializedData, _discovery, runtimeConfiguration);
        }

        // The types in this list are the only ones rebuilt from saved data. A saved record of any
        // other type, Nordic included, gives null from this overload, even though the overload
        // below handles Nordic.
        if (typeString == (string)ProgrammerType.NoahlinkWired)
        {
            return new NoahLinkWiredProgrammerInformation(savedProgrammer.SerializedData, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.HiPro)
        {
            return new HiProProgrammerInformation(savedProgrammer.SerializedData, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.WindowsBluetooth)
        {
            return new WindowsBluetoothProgrammerInformation(savedProgrammer.SerializedData, runtimeConfiguration);
        }

        return null;
    }

    /// <summary>
    /// Follows the same string dispatch as the saved-record overload, but wraps the live programmer
    /// directly with no deserialization.
    /// </summary>
    public IProgrammerInformation? GetProgrammerInformation(IProgrammer programmer)
    {
        var runtimeConfiguration = _runtimeConfigurationProvider?.GetProgrammerRuntimeConfiguration(programmer.ProgrammerType);

        var typeString = (string)programmer.ProgrammerType;

        if (typeString == (string)ProgrammerType.ZenvaTec)
        {
            return new ZenvaTecProgrammerInformation(programmer, runtimeConfiguration as ZenvaTecRuntimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.Bluegiga)
        {
            return new BluegigaProgrammerInformation(programmer, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.NoahlinkWireless)
        {
            return new NoahlinkWireless1ProgrammerInformation(programmer, _discovery, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.NoahlinkWireless2)
        {
            return new NoahlinkWireless2ProgrammerInformation(programmer, _discovery, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.Speedport)
        {
            return new SpeedportProgrammerInformation(programmer, _discovery, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.Nordic)
        {
            return new NordicProgrammerInformation(programmer, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.HiPro)
        {
            return new HiProProgrammerInformation(programmer, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.NoahlinkWired)
        {
            return new NoahLinkWiredProgrammerInformation(programmer, runtimeConfiguration);
        }

        if (typeString == (string)ProgrammerType.WindowsBluetooth)
        {
            return new WindowsBluetoothProgrammerInformation(programmer, runtimeConfiguration);
        }

        return null;
    }
}
