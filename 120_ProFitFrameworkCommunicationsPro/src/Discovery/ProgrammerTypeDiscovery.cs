/*
 * Finds programmers of one type by combining already connected programmers from a callback with
 * devices reported by a hardware detector. DiscoverAsync first collects the callback's
 * programmers. A single-programmer type that already has one returns it without touching the
 * hardware. Otherwise RetrieveProgrammerInfoAsync runs the detector and appends new devices
 * wrapped by the information factory. Whether one or several programmers are kept is fixed at
 * construction by allowMultipleProgrammers.
 */
using System.Runtime.InteropServices;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

namespace ProFit.Framework.Communications.ProgrammerManagement.Discovery {
    /// <summary>
    /// An implementation of <see cref="IProgrammerTypeDiscovery"/> used to find and instantiate programmers of a specific type.
    /// </summary>
    public class ProgrammerTypeDiscovery : IProgrammerTypeDiscovery {
        private readonly ProgrammerHardwareDetector _detector;
        private readonly ICategorizedLogger _logger;
        private readonly ICommonDataPath _commonDataPath;
        private readonly Func<IEnumerable<IProgrammerInformation>> _getConnectedProgrammers;
        private readonly IProgrammerInformationFactory _programmerInformationFactory;

        /// <summary>
        /// Creates an instance of <see cref="ProgrammerTypeDiscovery"/>.
        /// </summary>
        public ProgrammerTypeDiscovery(
            ProgrammerHardwareDetector detector,
            IProgrammerInformationFactory programmerInformationFactory,
            ICategorizedLogger logger,
            ICommonDataPath commonDataPath,
            Func<IEnumerable<IProgrammerInformation>> getConnectedProgrammers,
            bool allowMultipleProgrammers) {
            _detector = detector.ThrowIfNull(nameof(detector));
            _programmerInformationFactory = programmerInformationFactory.ThrowIfNull(nameof(programmerInformationFactory));
            _logger = logger.ThrowIfNull(nameof(logger));
            _commonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
            // Unlike the other arguments this may be null, in which case discovery starts from an
            // empty list.
            _getConnectedProgrammers = getConnectedProgrammers;
            AllowsMultipleProgrammers = allowMultipleProgrammers;
        }

        /// <summary>
        /// Whether or not this <see cref="ProgrammerTypeDiscovery"/> allows multiple programmers to be discovered.
        /// </summary>
        public bool AllowsMultipleProgrammers { get; }

        /// <summary>
        /// Discovers and builds a list of IProgrammerInformation models.
        /// </summary>
        public async Task<IEnumerable<IProgrammerInformation>> DiscoverAsync(CancellationToken cancellationToken = default) {
            var programmerInfos = new List<IProgrammerInformation>();

            if (_getConnectedProgrammers is not null) {
                var connectedProgrammers = _getConnectedProgrammers();
                if (connectedProgrammers is not null) {
                    programmerInfos.AddRange(connectedProgrammers);
                }
            }

            // Example: the callback returns A and B for a single-programmer type, so only A is
            // returned and no detector scan runs.
            if (!AllowsMultipleProgrammers && programmerInfos.Count > 0) {
                return programmerInfos.Take(1);
            }

            cancellationToken.ThrowIfCancellationRequested();
            return await RetrieveProgrammerInfoAsync(programmerInfos, cancellationToken);
        }

        /// <summary>
        /// Retrieves information about a programmer.
        /// </summary>
        public async Task<IEnumerable<IProgrammerInformation>> RetrieveProgrammerInfoAsync(
            List<IProgrammerInformation> programmerInfos,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();

            IProgrammer[] detectedDevices = null;

            try {
                detectedDevices = await _detector.DiscoverProgrammersAsync(_logger, _commonDataPath, cancellationToken).ConfigureAwait(false);
            }
            catch(COMException ex) {
                // A COM error with this HResult from the wired NoahLink detector is treated as the
                // detector not being installed. It is logged as info and null is returned, which
                // ProgrammerDiscovery treats as no programmers of this type. Any other error is
                // logged and rethrown with its stack kept.
                if (_detector is PRINOZO.FCP.Programmers.NoahLinkWired.NoahLinkWiredProgrammerDetector && (ex.HResult == -2147221164 || ex.ErrorCode == -2147221164)) {
                    _logger.Info($"The {_detector.GetType().Name} is likely not installed on this user's PC (0x80040154)");
                    return null;
                } else {
                    _logger.Error($"An error occurred discovering programmers using {_detector.GetType().Name}", ex);
                    throw;
                }
            }
            catch (Exception ex) {
                _logger.Error($"An error occurred discovering programmers using {_detector.GetType().Name}", ex);
                throw;
            }

            foreach (var programmer in detectedDevices) {
                // Devices already in the list are matched by their Programmer's Equals and not
                // wrapped again. Example: the list holds A, the detector reports A and C, and
                // multiple programmers are allowed, so the result is A then a new information for
                // C.
                if (!programmerInfos.Any(x => x.Programmer.Equals(programmer))) {
                    var programmerInfo = _programmerInformationFactory.GetProgrammerInformation(programmer);
                    programmerInfos.Add(programmerInfo);
                }

                // For a single-programmer type the loop stops after the first detected device,
                // whether or not it was added. When called from DiscoverAsync the list is empty
                // here, so that first device is what gets returned.
                if (!AllowsMultipleProgrammers) {
                    break;
                }
            }

            return programmerInfos;
        }
    }
}
