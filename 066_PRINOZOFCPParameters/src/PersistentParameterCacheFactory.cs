using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Parameters
{
    public class PersistentParameterCacheFactory : IPersistentParameterCacheFactory
    {
        private readonly IPersistentParameterCache _wrappedCache;
        private readonly IEnumerable<ParameterIdentifier> _timestampParameters;
        private readonly ParameterIdentifier _applicationTimestamp;
        private readonly Func<ParameterIdentifier, bool> _isParameterCacheableFunc;
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Only the wrapped cache, the timestamp list and the predicate are null-checked. The
        /// logger is stored as given. The application timestamp may be null and is passed on
        /// without a check, as the default identifier.
        /// </summary>
        public PersistentParameterCacheFactory(IPersistentParameterCache wrappedCache, IEnumerable<ParameterIdentifier> timestampParameters, ParameterIdentifier? applicationTimestamp, Func<ParameterIdentifier, bool> isParameterCacheableFunc , ICategorizedLogger categorizedLogger)
        {
            _wrappedCache = wrappedCache.ThrowIfNull(nameof(wrappedCache));
            _timestampParameters = timestampParameters.ThrowIfNull(nameof(timestampParameters));
            _applicationTimestamp = applicationTimestamp.GetValueOrDefault();
            _categorizedLogger = categorizedLogger;
            _isParameterCacheableFunc = isParameterCacheableFunc.ThrowIfNull(nameof(isParameterCacheableFunc));
        }

        /// <summary>
        /// Every cache created here shares the same wrapped persistent cache. Only the delegate
        /// that reads the timestamps differs between them.
        /// </summary>
        public ISelfInvalidatingParameterCache Create(Func<IEnumerable<ParameterIdentifier>, DigitalInstrumentValues> timestampReadingDelegate)
        {
            return new SelfInvalidatingParameterCache(_wrappedCache, timestampReadingDelegate, _timestampParameters, _applicationTimestamp, _isParameterCacheableFunc, _categorizedLogger);
        }
    }
}
