/*
 * Tries the primary translator and calls the fallback only when the primary returns null. The
 * fallback's result is returned as is, null included. Change events from either inner translator
 * are re-raised with the inner sender. The WithFallback extension builds the combination fluently.
 */
using System;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class ValueTranslatorWithFallback<TSource, TDestination> : IValueTranslator<TSource, TDestination> where TDestination : class
    {
        private readonly IValueTranslator<TSource, TDestination> _primaryTranslator;
        private readonly IValueTranslator<TSource, TDestination> _fallbackTranslator;

        public ValueTranslatorWithFallback(IValueTranslator<TSource, TDestination> primaryTranslator, IValueTranslator<TSource, TDestination> fallbackTranslator)
        {
            _primaryTranslator = primaryTranslator.ThrowIfNull(nameof(primaryTranslator));
            _fallbackTranslator = fallbackTranslator.ThrowIfNull(nameof(fallbackTranslator));

            // These handlers are attached for the wrapper's lifetime and are never detached, so
            // the inner translators keep references to the wrapper.
            _primaryTranslator.TranslationChanged += OnTranslationChanged;
            _fallbackTranslator.TranslationChanged += OnTranslationChanged;
        }

        private void OnTranslationChanged(object sender, EventArgs e)
        {
            TranslationChanged?.Invoke(sender, e);
        }

        public TDestination Translate(TSource value)
        {
            return _primaryTranslator.Translate(value) ?? _fallbackTranslator.Translate(value);
        }

        public event EventHandler TranslationChanged;
    }

    public static class ValueTranslatorWithFallbackExtensions
    {
        /// <summary>
        /// Adds a class constraint on TSource that the wrapper type itself does not require.
        /// </summary>
        public static IValueTranslator<TSource, TDestination> WithFallback<TSource, TDestination>(this IValueTranslator<TSource, TDestination> primaryTranslator, IValueTranslator<TSource, TDestination> fallbackTranslator) where TSource : class where TDestination : class
        {
            return new ValueTranslatorWithFallback<TSource, TDestination>(primaryTranslator, fallbackTranslator);
        }
    }
}
