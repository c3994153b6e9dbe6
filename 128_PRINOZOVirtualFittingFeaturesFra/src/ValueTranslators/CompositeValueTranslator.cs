/*
 * Chains two translators, so the input goes through the first and the result through the second.
 * It republishes TranslationChanged from either inner translator. Both inner translators are
 * subscribed in the constructor and never unsubscribed here.
 */
using PRINOZO.Common.Extensions.System;

// ReSharper disable CheckNamespace
namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class CompositeValueTranslator<TSource, TIntermediate, TDestination> : IValueTranslator<TSource, TDestination>
    {
        private readonly IValueTranslator<TSource, TIntermediate> _sourceToIntermediateTranslator;
        private readonly IValueTranslator<TIntermediate, TDestination> _intermediateToDestinationTranslator;

        public CompositeValueTranslator(
            IValueTranslator<TSource, TIntermediate> sourceToIntermediateTranslator,
            IValueTranslator<TIntermediate, TDestination> intermediateToDestinationTranslator
        )
        {
            _sourceToIntermediateTranslator =
                sourceToIntermediateTranslator.ThrowIfNull(nameof(sourceToIntermediateTranslator));
            _intermediateToDestinationTranslator =
                intermediateToDestinationTranslator.ThrowIfNull(nameof(intermediateToDestinationTranslator));
            // Subscribing to both stages means a change in either one is reported as a change of
            // the whole chain.
            _sourceToIntermediateTranslator.TranslationChanged += OnTranslationChanged;
            _intermediateToDestinationTranslator.TranslationChanged += OnTranslationChanged;
        }

        private void OnTranslationChanged(object sender, System.EventArgs e)
        {
            // The sender passed on is the inner translator that raised the event, not this
            // composite.
            TranslationChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// No null check in between: whatever the first stage returns, null included, goes to the
        /// second. The fallback composite differs here.
        /// </summary>
        public TDestination Translate(TSource value) =>
            _intermediateToDestinationTranslator.Translate(
                _sourceToIntermediateTranslator.Translate(value)
            );

        public event System.EventHandler TranslationChanged;
    }
}
