using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
    /// <summary>
    ///     Information about a <see cref="ZenvaTecProgrammer" />
    /// </summary>
    /// <seealso cref="IProgrammerInformation" />
    public class ZenvaTecProgrammerInformation : IProgrammerInformation
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ZenvaTecProgrammerInformation" /> class with a specific A1
        ///     programmer instance
        /// </summary>
        /// <param name="programmer">
        ///     The <see cref="ZenvaTecProgrammer" /></param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="programmer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="programmer" /> is not an A1 programmer</exception>
        public ZenvaTecProgrammerInformation(IProgrammer programmer, ZenvaTecRuntimeConfiguration? runtimeConfiguration = null)
        {
            // Only null is rejected here; the programmer's kind is not checked, so a non-A1
            // programmer fails later when it is converted in OpenProgrammerAsync or PeerId.
            _programmer = programmer.ThrowIfNull(nameof(programmer));
            // With no configuration given, the default is Local mode, no peer ID and the Prod
            // environment, so ToolTip shows the peer ID.
            RuntimeConfiguration = runtimeConfiguration ?? new ZenvaTecRuntimeConfiguration(TeldeLiaDataPath.CommonInstance);
        }

        public ZenvaTecProgrammerInformation(ZenvaTecRuntimeConfiguration? runtimeConfiguration = null)
        {
            // The programmer comes from the detector rather than the caller, so this overload
            // needs no hardware instance at hand.
            _programmer = new ZenvaTecProgrammerDetector().DeserializeProgrammer(null);
            RuntimeConfiguration = runtimeConfiguration ?? new ZenvaTecRuntimeConfiguration(TeldeLiaDataPath.CommonInstance);
        }

        /// <see cref="IProgrammerInformation.Port" />
        public string? Port => null;

        /// <see cref="IProgrammerInformation.ProgrammerSubType" />
        public string ProgrammerSubType => ProgrammerType.Name;

        /// <see cref="IProgrammerInformation.IsWireless" />
        public bool IsWireless => true;

        /// <see cref="IProgrammerInformation.Programmer" />
        public IProgrammer Programmer => _programmer;

        /// <inheritdoc cref="ZenvaTecRuntimeConfiguration"/>
        public ZenvaTecRuntimeConfiguration RuntimeConfiguration { get; }

        /// <see cref="IProgrammerInformation.SerializedProgrammer" />
        public static string SerializedData => "A1P";

        /// <see cref="IProgrammerInformation.SerializedProgrammer" />
        public string SerializedProgrammer => SerializedData;

        /// <see cref="IProgrammerInformation.ProgrammerType" />
        public ProgrammerType ProgrammerType => _programmer.ProgrammerType;

        /// <see cref="IProgrammerInformation.DisplayName" />
        public string DisplayName => "Telriria One Programmer";

        /// <see cref="IProgrammerInformation.InvariantName" />
        public string InvariantName => ProgrammerType.Name;

        /// <see cref="IProgrammerInformation.ToolTip" />
        public string ToolTip
        {
            get
            {
                // We never display the host id if running the remote UI, so lets not confuse anyone
                if (RuntimeConfiguration.Mode != ZenvaTecMode.Local) return DisplayName;

                // For example, a peer ID of "123456789" gives a tooltip ending in "(A1P ID:
                // 123-456-789)".
                return string.Format(CultureInfo.CurrentCulture, "{0} ({1}: {2})",
                    DisplayName,
                    PeerIdName,
                    FormattedPeerId);
            }
        }

        /// <see cref="IProgrammerInformation.OpenProgrammerAsync" />
        public Task<IProgrammerConnection> OpenProgrammerAsync(CancellationToken cancellationToken = default)
        {
            return
                Programmer.AsZenvaTec().
                    OpenAsync(RuntimeConfiguration.CommonDataPath, PeerId, RuntimeConfiguration.Environment, cancellationToken);
        }

        /// <summary>
        ///     Gets the name of the <see cref="PeerId" /> in the current translation.
        /// </summary>
        public string PeerIdName => "A1P ID";

        /// <summary>
        ///     Gets the <see cref="ZenvaTecProgrammer.PeerId" />,
        ///     used for connecting to third parties via A1 Partner Connect.
        /// </summary>
        public string? PeerId => RuntimeConfiguration.PeerId ?? (s_AutoGeneratedPeerId ??= Programmer?.AsZenvaTec().GetAutoGeneratedPeerId());

        /// <summary>
        ///     Gets the formatted A1 Partners Id <see cref="PeerId" />.
        /// </summary>
        public string? FormattedPeerId
        {
            get
            {
                // The peer ID is read once into a local, so the checks and the loop below all work
                // on the same value.
                var a1PartnerConnectId = PeerId;

                // A null, empty or whitespace ID is returned unchanged, with no dashes added.
                if (string.IsNullOrWhiteSpace(a1PartnerConnectId)) return a1PartnerConnectId;

                var peerId = string.Empty;

                for (var i = 0; i < a1PartnerConnectId.Length; i++)
                {
                    // A dash goes before every third character after the first. For example,
                    // "12345678" becomes "123-456-78", and a short ID of three or fewer characters
                    // stays as it is.
                    if (i > 0 && i % 3 == 0)
                    {
                        peerId += "-";
                    }

                    peerId += a1PartnerConnectId[i];
                }

                return peerId;
            }
        }

        public override bool Equals(object? obj)
        {
            // Every instance counts as equal to every other one, whatever its programmer or
            // configuration. This matches GetHashCode, which is built from the constant
            // SerializedProgrammer.
            return obj is ZenvaTecProgrammerInformation;
        }

        public override int GetHashCode()
        {
            return SerializedProgrammer.GetHashCode();
        }

        protected readonly IProgrammer? _programmer;
        private static string? s_AutoGeneratedPeerId;
    }
}
