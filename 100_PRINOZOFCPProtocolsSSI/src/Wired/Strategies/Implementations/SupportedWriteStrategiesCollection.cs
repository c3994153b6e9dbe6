/*
 * Holds the write strategies offered to callers and, on first access, drops those the device can't
 * use. A strategy that implements ICapabilityDependentCommand is kept only if it accepts the
 * capabilities fetched from the device; other strategies are always kept. The filtered list
 * replaces the original, and the capabilities are fetched only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
    public class SupportedWriteStrategiesCollection : ISupportedWriteStrategiesCollection
    {
        [NeedsDependency]
        private readonly IGetCapabilitiesCommand _getCapabilitiesCommand;
        [SubMembersNeedDependencies]
        private List<IWriteStrategy> _supportedWriteStrategies;

        private bool _haveStrategiesBeenFiltered;

        public SupportedWriteStrategiesCollection(params IWriteStrategy[] supportedWriteStrategies)
        {
            if (supportedWriteStrategies == null)
            {
                throw new ArgumentNullException(nameof(supportedWriteStrategies));
            }
            _supportedWriteStrategies = supportedWriteStrategies.ToList();
            // At least one strategy is required up front, although filtering can later leave the
            // list empty.
            if (!_supportedWriteStrategies.Any())
            {
                throw new ArgumentException("Must provide at least one write strategy",
                    nameof(supportedWriteStrategies));
            }
        }

        public IEnumerable<IWriteStrategy> SupportedWriteStrategies
        {
            get
            {
                if (!_haveStrategiesBeenFiltered)
                {
                    var capabilities = _getCapabilitiesCommand.GetCapabilities();
                    _supportedWriteStrategies = _supportedWriteStrategies.Where(
                        strategy => !(strategy is ICapabilityDependentCommand capabilityDependentStrategy) ||
                                    capabilityDependentStrategy.IsCommandAvailableForCapabilities(capabilities))
                                                          .ToList();
                    // Set after filtering so that later reads return the cached list without
                    // another capabilities query.
                    _haveStrategiesBeenFiltered = true;
                }

                return _supportedWriteStrategies;
            }
        }

        public IEnumerator<IWriteStrategy> GetEnumerator()
        {
            return SupportedWriteStrategies.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
