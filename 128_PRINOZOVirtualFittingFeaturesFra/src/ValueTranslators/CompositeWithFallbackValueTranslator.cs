/*
 * Chains two translators like the plain composite, but when the first stage returns null the
 * original input goes to a fallback translator instead of the second stage. Event subscriptions
 * are passed straight through to all three inner translators. A handler added here therefore fires
 * on a change in any of them and receives their events directly.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class CompositeWithFallbackValueTranslator<TSource, TIntermediate, TDestination> : IValueTranslator<TSource, TDestination>
        where TIntermediate : class
    {
        private readonly IValueTranslator<TSource, TIntermediate> _sourceToIntermediateTranslator;
        private readonly IValueTranslator<TIntermediate, TDestination> _intermediateToDestinationTranslator;
        private readonly IValueTranslator<TSource, TDestination> _fallbackTranslator;

        public CompositeWithFallbackValueTranslator(
            IValueTranslator<TSource, TIntermediate> sourceToIntermediateTranslator,
            IValueTranslator<TIntermediate, TDestination> intermediateToDestinationTranslator,
            IValueTranslator<TSource, TDestination> fallbackTranslator
        )
        {
            _sourceToIntermediateTranslator =
                sourceToIntermediateTranslator.ThrowIfNull(nameof(sourceToIntermediateTranslator));
            _intermediateToDestinationTranslator =
                intermediateToDestinationTranslator.ThrowIfNull(nameof(intermediateToDestinationTranslator));
            _fallbackTranslator = fallbackTranslator.ThrowIfNull(nameof(fallbackTranslator));
        }

        public TDestination Translate(TSource value)
        {
            // The first stage always runs, even when the fallback ends up producing the result.
            // For example, a safe downcast that returns null for a non-matching input sends that
            // original input to the fallback.
            var intermediateValue = _sourceToIntermediateTranslator.Translate(value);

            if (intermediateValue != null)
            {
                // The second stage is only ever given a non-null intermediate value.
                return _intermediateToDestinationTranslator.Translate(intermediateValue);
            }

            return _fallbackTranslator.Translate(value);
        }

        public event System.EventHandler TranslationChanged
        {
            // No handler list is kept here. Each add subscribes the delegate to all three inner
            // translators, and a remove must pass the same delegate to detach it from all three.
            add
            {
                _sourceToIntermediateTranslator.TranslationChanged += value;
                _intermediateToDestinationTranslator.TranslationChanged += value;
                _fallbackTranslator.TranslationChanged += value;
            }
            remove
            {
                _sourceToIntermediateTranslator.TranslationChanged -= value;
                _intermediateToDestinationTranslator.TranslationChanged -= value;
                _fallbackTranslator.TranslationChanged -= value;
            }
        }
    }
}
