/*
 * Maps a programmer type to a ProgrammerTypeDiscovery set up with the matching hardware detector
 * and a single or multiple programmer setting. The constructor stores the discoverable types,
 * logger, data path and connected-programmers callback. It also builds one
 * ProgrammerInformationFactory from the discovery and runtime configuration provider, and every
 * created discovery shares it. Each call to CreateProgrammerTypeDiscovery makes a new detector and
 * discovery object; nothing is cached.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec;
using PRINOZO.FCP.Programmers.BLE.Bluegiga;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Programmers.SpeedPort;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

namespace ProFit.Framework.Communications.ProgrammerManagement.Discovery {
    /// <summary>
    /// Internal; ProgrammerDiscovery builds it when no factory of its own is supplied.
    /// </summary>
    internal class ProgrammerTypeDiscoveryFactory : IProgrammerTypeDiscoveryFactory {
        private readonly ProgrammerInformationFactory _informationFactory;
        private readonly IList<ProgrammerType> _discoverableTypes;
        private readonly ICategorizedLogger _logger;
        private readonly ICommonDataPath _commonDataPath;
        private readonly Func<IEnumerable<IProgrammerInformation>> _getConnectedProgrammers;

        internal ProgrammerTypeDiscoveryFactory(
            IList<ProgrammerType> discoverableTypes,
            ICategorizedLogger logger,
            ICommonDataPath commonDataPath,
            Func<IEnumerable<IProgrammerInformation>> getConnectedProgrammers,
            IProgrammerDiscovery discovery = null,
            IProgrammerRuntimeConfigurationProvider runtimeConfigurationProvider = null) {
            _discoverableTypes = discoverableTypes.ThrowIfNull(nameof(discoverableTypes));
            _logger = logger.ThrowIfNull(nameof(logger));
            _commonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
            // May be null; the lambdas passed to each discovery use null-conditional calls, so a
            // missing callback or a null result simply gives null.
            _getConnectedProgrammers = getConnectedProgrammers;
            // Built once here and handed to every discovery this factory creates, so all types
            // share the same information factory instance.
            _informationFactory = new ProgrammerInformationFactory(discovery, runtimeConfigurationProvider);
        }

        public IProgrammerTypeDiscovery CreateProgrammerTypeDiscovery(ProgrammerType type) {
            // Types outside the discoverable list get null even if a detector exists for them, so
            // callers must handle null.
            if (!_discoverableTypes.Contains(type)) {
                return null;
            }

            // The type is matched by its string conversion, so any ProgrammerType whose string
            // equals one of the known names below is recognised.
            var typeName = (string)type;

            if (typeName == (string)ProgrammerType.ZenvaTec) {
                // The lambda captures type and filters the shared callback's result to programmers
                // of this type, so each discovery only starts from its own connected devices. The
                // same pattern repeats in every branch below.
                return new ProgrammerTypeDiscovery(new ZenvaTecProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    false);
            }
            if (typeName == (string)ProgrammerType.Bluegiga) {
                return new ProgrammerTypeDiscovery(new BluegigaProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    false);
            }
            // NoahlinkWireless, NoahlinkWireless2, Speedport and HiPro allow several devices.
            // ZenvaTec, Bluegiga, NoahlinkWired and WindowsBluetooth allow one each.
            if (typeName == (string)ProgrammerType.NoahlinkWireless) {
                return new ProgrammerTypeDiscovery(new NoahlinkWirelessProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    true);
            }
            if (typeName == (string)ProgrammerType.NoahlinkWireless2) {
                return new ProgrammerTypeDiscovery(new NoahlinkWireless2ProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    true);
            }
            if (typeName == (string)ProgrammerType.NoahlinkWired) {
                // This detector is the one whose COM not-installed error ProgrammerTypeDiscovery
                // turns into a null result instead of an exception.
                return new ProgrammerTypeDiscovery(new NoahLinkWiredProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    false);
            }
            if (typeName == (string)ProgrammerType.Speedport) {
                return new ProgrammerTypeDiscovery(new SpeedportProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    true);
            }
            if (typeName == (string)ProgrammerType.HiPro) {
                return new ProgrammerTypeDiscovery(new HiProProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    true);
            }
            if (typeName == (string)ProgrammerType.WindowsBluetooth) {
                return new ProgrammerTypeDiscovery(new WindowsBluetoothProgrammerDetector(),
                    _informationFactory,
                    _logger,
                    _commonDataPath,
                    () => _getConnectedProgrammers?.Invoke()?.Where(x => x.ProgrammerType == type),
                    false);
            }

            // A discoverable type whose name matches none of the branches above also gets null,
            // which ProgrammerDiscovery skips.
            return null;
        }
    }
}
