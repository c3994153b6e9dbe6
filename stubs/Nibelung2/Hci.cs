// Stand-in for the NOAHlink Wireless 2 SDK (Nibelung2, not served): the HCI, SMP and ATT values and exceptions the
// programmer code names. Only the members its callers use.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nibelung2.Communication.Base
{
    /// <summary>An event handler the SDK awaits.</summary>
    public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs args, CancellationToken cancellationToken);
}

namespace Nibelung2.Communication.Base.HCI
{
    public enum HciCommandType
    {
        CreateConnection,
    }

    public enum HciErrorCode : byte
    {
        Success = 0x00,
        PinOrKeyMissing = 0x06,
        ConnectionTimeout = 0x08,
        CommandDisallowed = 0x0C,
        ConnectionFailedToBeEstablished = 0x3E,
    }

    [Flags]
    public enum LeAllPhys : byte
    {
        AllHostPrefsSpecified = 0,
        TxAndRxPrefer = AllHostPrefsSpecified,
    }

    [Flags]
    public enum LeTxPhys : byte
    {
        Le1M = 1,
        Le2M = 2,
        Le2MPhy = Le2M,
    }

    [Flags]
    public enum LeRxPhys : byte
    {
        Le1M = 1,
        Le2M = 2,
        Le2MPhy = Le2M,
    }

    public enum LePrivacyMode
    {
        OffModeOnlyAccepted,
        DeviceIsPreferred,
        DevicePrivacy,
    }

    public class HciCommandException : Exception
    {
        public HciCommandException(string message) : base(message) { }
    }
}

namespace Nibelung2.Communication.Base.HCI.LeConnect
{
    public enum LeExtendedConnectFilterPolicy
    {
        NoFiltering,
        NormalAndResolvedAddressFiltering,
    }
}

namespace Nibelung2.HCI.Exceptions
{
    public class HciTimeoutException : TimeoutException
    {
        public HciTimeoutException(string message) : base(message) { }
    }
}

namespace Nibelung2.SMP.Exceptions
{
    public class SmpDeviceException : Exception
    {
        public SmpDeviceException(Nibelung2.Communication.Base.HCI.HciErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public Nibelung2.Communication.Base.HCI.HciErrorCode ErrorCode { get; }
    }

    public class SmpDisconnectException : Exception
    {
        public SmpDisconnectException(string message) : base(message) { }
    }
}

namespace Nibelung2.ATT
{
    public static class AttConsts
    {
        public const int MinMTUSize = 23;
    }
}

namespace Nibelung2.ATT.Exceptions.Response
{
    using PRINOZO.FCP.Programmers.Connection;

    /// <summary>An ATT error response; its code is read as the project's attribute protocol error code.</summary>
    public class AttResponseException : Exception
    {
        public AttResponseException(BluetoothAttributeProtocolErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public BluetoothAttributeProtocolErrorCode ErrorCode { get; }
    }

    public class AttInsufficientEncryptionException : AttResponseException
    {
        public AttInsufficientEncryptionException(string message)
            : base(BluetoothAttributeProtocolErrorCode.InsufficientEncryption, message) { }
    }

    public class AttInsufficientAuthenticationException : AttResponseException
    {
        public AttInsufficientAuthenticationException(string message)
            : base(BluetoothAttributeProtocolErrorCode.InsufficientAuthentication, message) { }
    }
}

namespace Nibelung2.CPD.Exceptions
{
    public class CPDException : Exception
    {
        public CPDException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public enum ConnectFailPhase
    {
        CreateConnection,
        ConnectionComplete,
    }

    public class ConnectException : CPDException
    {
        public ConnectException(string message, ConnectFailPhase connectFailPhase, Exception innerException = null)
            : base(message, innerException)
        {
            ConnectFailPhase = connectFailPhase;
        }

        public ConnectFailPhase ConnectFailPhase { get; }
    }

    public class BondingException : CPDException
    {
        public BondingException(string message) : base(message) { }
    }
}

namespace Nibelung2.GATT.Server
{
    /// <summary>The peer's GATT database hash (none is exchanged here).</summary>
    public class DatabaseHash
    {
        public DatabaseHash(byte[] value) { Value = value; }

        public byte[] Value { get; }
    }

    [Flags]
    public enum ClientSupportedFeaturesOptions : byte
    {
        None = 0,
        RobustCaching = 1,
    }
}

namespace Nibelung2.Logging
{
    using Microsoft.Extensions.Logging;

    /// <summary>Hands the SDK's log output to a Microsoft.Extensions.Logging factory.</summary>
    public class MicrosoftLoggerFactory
    {
        public MicrosoftLoggerFactory(ILoggerFactory loggerFactory)
        {
            LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public ILoggerFactory LoggerFactory { get; }
    }

    public static class LogManager
    {
        private static MicrosoftLoggerFactory _factory;

        public static void Initialize(MicrosoftLoggerFactory factory) => _factory = factory;

        internal static ILogger GetLogger(string category) => _factory?.LoggerFactory.CreateLogger(category);
    }
}
