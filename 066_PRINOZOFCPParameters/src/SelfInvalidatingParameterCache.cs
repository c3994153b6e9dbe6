namespace PRINOZO.FCP.Parameters
{
    using System;
    using System.Collections.Generic;
    using global::PRINOZO.Common.ComponentFramework.Data;
    using global::PRINOZO.Common.Extensions.System;
    using global::PRINOZO.Common.Logging;

    /// <summary>
    /// Provides a cache wrapper that self-invalidates based on the current value of specified timestamp parameter(s).
    /// </summary>
    public class SelfInvalidatingParameterCache : ISelfInvalidatingParameterCache
    {
        private readonly IPersistentParameterCache _wrappedCache;
        private readonly Func<ParameterIdentifier, bool> _isParameterCacheableFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfInvalidatingParameterCache" /> class.
        /// </summary>
        /// <param name="wrappedCache">The underlying parameter cache.</param>
        /// <param name="timestampReadingDelegate">Reads the values of the specified parameters from the device, in a lightweight manner.</param>
        /// <param name="timestampParameters">The collection of parameter identifiers that represents the timestamp parameter(s).</param>
        /// <param name="applicationTimestamp">The single application's timestamp parameter, if it exists. Single application products include FCT medTouch (8.6") and PRINOZO (in AID mode).</param>
        /// <param name="isParameterCacheableFunc">Provides a mechanism to determine if a given parameter identifier is cacheable.</param>
        /// <param name="categorizedLogger">The current categorized logger.</param>
        public SelfInvalidatingParameterCache(
            IPersistentParameterCache wrappedCache,
            Func<IEnumerable<ParameterIdentifier>, DigitalInstrumentValues> timestampReadingDelegate,
            IEnumerable<ParameterIdentifier> timestampParameters,
            ParameterIdentifier applicationTimestamp,
            Func<ParameterIdentifier, bool> isParameterCacheableFunc,
            ICategorizedLogger categorizedLogger)
        {
            // The wrapped cache is validated before the timestamp check below uses it.
            _wrappedCache = wrappedCache.ThrowIfNull(nameof(wrappedCache));

            timestampReadingDelegate.ThrowIfNull(nameof(timestampReadingDelegate));
            TimestampParameters = timestampParameters.ThrowIfNull(nameof(timestampParameters)).AsReadOnlyCollection();
            ApplicationTimestampParameter = applicationTimestamp;

            _isParameterCacheableFunc = isParameterCacheableFunc.ThrowIfNull(nameof(isParameterCacheableFunc));

            // Validate the timestamp parameter(s) which gate's the cache's validity...
            var applicationTimestampValues = timestampReadingDelegate(TimestampParameters);
            // On the first timestamp that is missing from the cache or differs from the device,
            // the whole cache is cleared and reseeded with every freshly read timestamp, and the
            // loop stops; later timestamps are not compared. An empty timestamp set never clears
            // the cache.
            foreach (var parameter in applicationTimestampValues)
            {
                var result = _wrappedCache.TryGetParameterValue(parameter.Key, out var value);
                // Both sides are cast to uint, so a boxed value of another type fails the cast
                // rather than comparing unequal.
                if (result && (uint)parameter.Value == (uint)value)
                {
                    categorizedLogger?.Info(FormattableString.Invariant($"The parameter cache's '{parameter.Key}' parameter value matches that of the aid: {(uint)value}"));
                    continue;
                }

                // Clearing happens even when the timestamp was simply absent, so a cache never
                // seeded with timestamps starts empty.
                _wrappedCache.Clear();
                // A missing cached timestamp clears silently; only a true mismatch is logged,
                // since there is no cached value to report.
                if (result)
                {
                    categorizedLogger?.Info(FormattableString.Invariant($"The parameter cache has been cleared because of a mismatch in the '{parameter.Key}' parameter. Cache: {(uint)value}, Aid: {(uint)parameter.Value}"));
                }

                // Reseeding with the device timestamps lets the next construction compare against
                // them; without it every start would clear again.
                _wrappedCache.Update(applicationTimestampValues);
                return;
            }
        }

        /// <inheritdoc />
        public ParameterIdentifier ApplicationTimestampParameter { get; }

        /// <inheritdoc />
        public IReadOnlyCollection<ParameterIdentifier> TimestampParameters { get; }

        /// <inheritdoc />
        public bool IsCacheable(ParameterIdentifier parameter)
        {
            return _isParameterCacheableFunc.Invoke(parameter);
        }

        /// <inheritdoc />
        public void Clear()
        {
            _wrappedCache.Clear();
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetAllParameterValues()
        {
            return _wrappedCache.GetAllParameterValues();
        }

        /// <inheritdoc />
        public bool TryGetParameterValue(ParameterIdentifier parameter, out object value)
        {
            return _wrappedCache.TryGetParameterValue(parameter, out value);
        }

        /// <inheritdoc />
        public void Update(DigitalInstrumentValues newParameterValues)
        {
            _wrappedCache.Update(newParameterValues);
        }
    }
}
