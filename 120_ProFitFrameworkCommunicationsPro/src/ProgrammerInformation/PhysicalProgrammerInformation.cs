/*
 * Wraps one physical programmer so that it can be compared, displayed and opened, and caches its
 * firmware details after the first successful query. Each instance holds the programmer together
 * with its serialized text, taken either from a live programmer or rebuilt from saved text by a
 * detector. Equality and hash codes depend only on that text. Opening goes through a rediscovery
 * scan that matches the programmer's serial when a discovery service was supplied, and opens
 * directly otherwise. A shared async lock keeps opening and firmware retrieval from overlapping,
 * so the firmware query runs against at most one connection at a time.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Programmers.SpeedPort;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using Nito.AsyncEx;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

public abstract class PhysicalProgrammerInformation : IPhysicalProgrammerInformation
{
    #region Private Fields

    protected readonly IProgrammer _programmer;

    protected readonly IProgrammerRuntimeConfiguration _runtimeConfiguration;
    /// <summary>
    /// Null means connections are opened directly on the programmer; non-null means the programmer
    /// is first located again by serial through discovery.
    /// </summary>
    private readonly IProgrammerDiscovery? _discovery;
    /// <summary>
    /// Fixed at construction and never changed, so Equals and GetHashCode stay stable for the
    /// object's lifetime.
    /// </summary>
    protected readonly string _serializedProgrammer;
    /// <summary>
    /// Held by both OpenProgrammerAsync and RetrieveFirmwareInformationAsync. The lock is not
    /// reentrant, so the helper called inside them must not take it again.
    /// </summary>
    private AsyncLock _lockOpenAsync = new AsyncLock();
    #endregion

    #region Constructors

    /// <summary>
    /// Serializes the live programmer once, so that it equals an instance rebuilt from the same
    /// saved text.
    /// </summary>
    protected PhysicalProgrammerInformation(IProgrammer programmer, IProgrammerRuntimeConfiguration? runtimeConfiguration = null, IProgrammerDiscovery? discovery = null)
    {
        _programmer = programmer.ThrowIfNull(nameof(programmer));
        _serializedProgrammer = _programmer.Serialize();
        RuntimeConfiguration = runtimeConfiguration ?? new ProgrammerRuntimeConfiguration(TeldeLiaDataPath.CommonInstance);
        _discovery = discovery;
    }

    protected PhysicalProgrammerInformation(string serializedProgrammer,
        ProgrammerHardwareDetector detector, IProgrammerRuntimeConfiguration? runtimeConfiguration = null, IProgrammerDiscovery? discovery = null)
    {
        _serializedProgrammer = serializedProgrammer.ThrowIfNull(nameof(serializedProgrammer));
        // This relies on the serialized field being assigned on the line above, because the
        // SerializedProgrammer property reads that field.
        _programmer = detector.DeserializeProgrammer(SerializedProgrammer);
        RuntimeConfiguration = runtimeConfiguration ?? new ProgrammerRuntimeConfiguration(TeldeLiaDataPath.CommonInstance);
        _discovery = discovery;
    }

    #endregion

    #region Public Properties

    public IProgrammer Programmer => _programmer;

    public string SerializedProgrammer => _serializedProgrammer;
    public IProgrammerRuntimeConfiguration RuntimeConfiguration { get; }

    public ProgrammerType ProgrammerType => _programmer.ProgrammerType;

    public virtual string InvariantName => ProgrammerType.Name;

    #endregion

    #region IProgrammerInformation Members

    public virtual string ToolTip => GetToolTip(DisplayName);

    /// <summary>
    /// True when either the BLE flag or the Wireless flag is set in the communication-type bit set.
    /// </summary>
    public bool IsWireless => (_programmer.CommunicationType.HasFlag(ProgrammerCommunicationMethods.BLE)
                               || _programmer.CommunicationType.HasFlag(ProgrammerCommunicationMethods.Wireless));

    public abstract string DisplayName { get; }

    public abstract string Port { get; }

    public virtual bool IsDiscontinued { get; } = false;

    public virtual string ProgrammerSubType => ProgrammerType.Name;

    /// <summary>
    /// A null isSupported marks the firmware as not yet retrieved and makes FirmwareVersion and
    /// IsSupported throw. After retrieval the version can still be null.
    /// </summary>
    protected virtual (string? version, bool? isSupported) FirmwareInformation
    {
        get;
        set;
    } = new(null, null);

    #endregion

    #region Private Methods

    /// <summary>
    /// Appends the serial after a space when it is non-empty: text "X" with serial "123" gives "X
    /// 123", and an empty serial gives "X".
    /// </summary>
    protected string GetToolTip(string programmerText)
    {
        return _programmer.Serial.Length > 0
            ? string.Format(CultureInfo.CurrentCulture, "{0} {1}", programmerText, _programmer.Serial)
            : programmerText;
    }

    #endregion

    /// <summary>
    /// Matches any IProgrammerInformation, including other subclasses, whose serialized text is
    /// equal by ordinal comparison.
    /// </summary>
    public override bool Equals(object? obj)
    {
        var p = obj as IProgrammerInformation;
        return p is not null && _serializedProgrammer.Equals(p.SerializedProgrammer);
    }

    public override int GetHashCode()
    {
        return _serializedProgrammer.GetHashCode();
    }

    /// <summary>
    /// The caller owns and must dispose the returned connection. Null means no matching programmer
    /// was found through discovery.
    /// </summary>
    public async Task<IProgrammerConnection?> OpenProgrammerAsync(CancellationToken cancellationToken = default)
    {
        using (await _lockOpenAsync.LockAsync().ConfigureAwait(false))
        {
            IProgrammerConnection? programmerConnection;
            if (_discovery is not null)
            {
                programmerConnection = await OpenAvailableProgrammerConnectionAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                programmerConnection = await Programmer.OpenAsync(RuntimeConfiguration.CommonDataPath, cancellationToken).ConfigureAwait(false);
            }

            if (programmerConnection is not null)
            {
                // The firmware is queried on this same connection while the lock is still held, so
                // a later property read does not need a second connection.
                await RetrieveFirmwareInformationImplAsync(programmerConnection).ConfigureAwait(false);
            }

            return programmerConnection;
        }
    }

    private async Task<IProgrammerConnection?> OpenAvailableProgrammerConnectionAsync(CancellationToken cancellationToken = default)
    {
        // The scan is restricted to this programmer's type, and the first result with the same
        // serial wins. Returning from inside the loop stops the enumeration early.
        await foreach (var programmer in _discovery!.DiscoverProgrammersAsync(cancellationToken, ProgrammerType).ConfigureAwait(false))
        {
            if (programmer.Programmer.Serial.Equals(Programmer.Serial))
            {
                return await programmer.Programmer.OpenAsync(RuntimeConfiguration.CommonDataPath, cancellationToken).ConfigureAwait(false);
            }
        }

        return null;
    }

    /// <summary>
    /// The firmware version of the programmer. If this has not been downloaded, an InvalidOperationException will be thrown.
    /// </summary>
    public string FirmwareVersion
    {
        get
        {
            if (FirmwareInformation.isSupported is null)
            {
                throw new InvalidOperationException("FirmwareVersion not initialized; initialize via OpenProgrammerAsync or RetrieveFirmwareInformationAsync.");
            }

            return FirmwareInformation.version!;
        }
    }

    /// <summary>
    /// Is the firmware supported for the programmer. If this has not been downloaded, an InvalidOperationException will be thrown.
    /// </summary>
    public bool IsSupported
    {
        get
        {
            if (FirmwareInformation.isSupported is null)
            {
                throw new InvalidOperationException("IsSupported not initialized; initialize via OpenProgrammerAsync or RetrieveFirmwareInformationAsync.");
            }

            return FirmwareInformation.isSupported.Value;
        }
    }

    /// <summary>
    /// Does nothing once the firmware is known. Otherwise it opens a temporary connection, queries
    /// it and disposes it. A using block on a null connection is legal and disposes nothing.
    /// </summary>
    public async Task RetrieveFirmwareInformationAsync()
    {
        using (await _lockOpenAsync.LockAsync().ConfigureAwait(false))
        {
            var (_, isSupported) = FirmwareInformation;
            if (isSupported is not null)
            {
                return;
            }

            IProgrammerConnection? conn;
            if (_discovery != null)
            {
                conn = await OpenAvailableProgrammerConnectionAsync().ConfigureAwait(false);
            }
            else
            {
                conn = await Programmer.OpenAsync(RuntimeConfiguration.CommonDataPath).ConfigureAwait(false);
            }

            using (conn)
            {
                if (conn is not null)
                {
                    await RetrieveFirmwareInformationImplAsync(conn).ConfigureAwait(false);
                }

                return;
            }
        }
    }

    /// <summary>
    /// If the connection exposes no firmware command, the values stay unset and the properties keep
    /// throwing. If the version query fails, the result is (null, true). If only the support query
    /// fails, the result is (version, true), so an error counts as supported.
    /// </summary>
    protected async Task RetrieveFirmwareInformationImplAsync(IProgrammerConnection connection)
    {
        var (_, isSupported) = FirmwareInformation;
        if (isSupported is not null)
        {
            return;
        }

        var command = connection.GetComponent<IGetProgrammerFirmwareVersionCommand>();
        if (command is not null)
        {
            try
            {
                var version = await command.GetProgrammerFirmwareVersionAsync().ConfigureAwait(false);
                try
                {
                    var supported = await command.GetIsFirmwareSupportedAsync().ConfigureAwait(false);
                    FirmwareInformation = new ValueTuple<string, bool?>(version.ToString(), supported);
                }
                catch (Exception es)
                {
                    BasicLogManager.GetLogger(nameof(PhysicalProgrammerInformation))
                                   .Error($"Exception thrown checking programmer firmware support ({ProgrammerType}).", es);
                    FirmwareInformation = (version.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(nameof(PhysicalProgrammerInformation))
                               .Error($"Exception thrown obtaining programmer firmware version ({ProgrammerType}).", ex);
                FirmwareInformation = new ValueTuple<string?, bool?>(null, true);
            }
        }
    }
}
