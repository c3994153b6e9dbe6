/*
 * Runs discovery across a fixed list of programmer types and streams the results as one
 * asynchronous sequence. The constructor logs the discoverable types and, unless a factory is
 * supplied, builds a ProgrammerTypeDiscoveryFactory that also receives this instance.
 * DiscoverProgrammersAsync then goes through the types one at a time in list order. For each type
 * it asks the factory for a discovery object, awaits that object's DiscoverAsync and yields each
 * programmer information it returns.
 */
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.ProgrammerManagement.Discovery {
    /// <summary>
    /// Used to find and return valid programmers.
    /// </summary>
    public class ProgrammerDiscovery : IProgrammerDiscovery {
        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ProgrammerDiscovery));

        /// <summary>
        /// Creates an instance of a <see cref="ProgrammerDiscovery"/> tool.
        /// </summary>
        public ProgrammerDiscovery(
            IList<ProgrammerType> discoverableProgrammerTypes,
            Func<IEnumerable<IProgrammerInformation>> getConnectedProgrammers = null,
            IProgrammerTypeDiscoveryFactory programmerTypeDiscoveryFactory = null,
            IProgrammerRuntimeConfigurationProvider runtimeConfigurationProvider = null) {
            _discoverableTypes = discoverableProgrammerTypes.ThrowIfNull(nameof(discoverableProgrammerTypes));

            // Created on every construction, but only used when no factory is passed in.
            var categorizedLogger = PRINOZO.Common.Logging.Logger.Common().BindCategory(this);

            if (discoverableProgrammerTypes.Any()) {
                _log.Info($"ProgrammerDiscovery -  ({discoverableProgrammerTypes.Count()}) programmer types that are discoverable:");
                foreach (var type in discoverableProgrammerTypes) {
                    _log.Info($"     - {type.Name}");
                }
            }

            // Passing this hands this instance on to the information factory the default factory
            // builds; a supplied factory ignores all of these arguments.
            _programmerTypeDiscoveryFactory = programmerTypeDiscoveryFactory
                ?? new ProgrammerTypeDiscoveryFactory(
                    _discoverableTypes,
                    categorizedLogger,
                    TeldeLiaDataPath.CommonInstance,
                    getConnectedProgrammers,
                    this,
                    runtimeConfigurationProvider);
        }

        private readonly IProgrammerTypeDiscoveryFactory _programmerTypeDiscoveryFactory;
        private readonly IList<ProgrammerType> _discoverableTypes;

        /// <summary>
        /// Discovers programmers async.
        /// </summary>
        public async IAsyncEnumerable<IProgrammerInformation> DiscoverProgrammersAsync(
            [EnumeratorCancellation]
            CancellationToken cancellationToken,
            ProgrammerType programmerTypeToDiscover = null) {
            foreach (var programmerType in _discoverableTypes) {
                // A null filter discovers every listed type; otherwise only the type equal to it
                // runs, so a filter type not in the list yields nothing.
                if (programmerTypeToDiscover != null && !programmerType.Equals(programmerTypeToDiscover)) {
                    continue;
                }

                var typeDiscovery = _programmerTypeDiscoveryFactory.CreateProgrammerTypeDiscovery(programmerType);
                // The factory returns null for a type that is not discoverable or has no detector,
                // and such a type is skipped.
                if (typeDiscovery == null) {
                    continue;
                }

                IEnumerable<IProgrammerInformation> discoveredProgrammerInfos = null;

                // Any exception from one type's discovery, cancellation included, is caught and
                // leaves the result null, so the loop goes on to the next type instead of ending
                // the sequence.
                try {
                    discoveredProgrammerInfos = await typeDiscovery.DiscoverAsync(cancellationToken).ConfigureAwait(false);
                }
                catch {
                }

                if (discoveredProgrammerInfos != null) {
                    using var programmerInformations = discoveredProgrammerInfos.GetEnumerator();
                    while (programmerInformations.MoveNext()) {
                        var programmerInformationItem = programmerInformations.Current;
                        // Checked before each yield, so once cancelled the item already fetched is
                        // dropped and the whole sequence ends, including any types not yet
                        // visited.
                        if (cancellationToken.IsCancellationRequested) {
                            yield break;
                        }

                        yield return programmerInformationItem;
                    }
                }
            }
        }
    }
}
