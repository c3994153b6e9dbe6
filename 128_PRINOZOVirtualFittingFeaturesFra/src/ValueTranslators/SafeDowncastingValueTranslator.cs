/*
 * Translates with an as cast. An input that is null or not a TDestination yields null instead of
 * throwing. Common holds one lazily created instance per type pair.
 */
using System;
using static PRINOZO.Common.Extensions.System.ThreadSafe;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class SafeDowncastingValueTranslator<TSource, TDestination> : IValueTranslator<TSource, TDestination> where TDestination : class, TSource
    {
        private static SafeDowncastingValueTranslator<TSource, TDestination> _common;
        public static SafeDowncastingValueTranslator<TSource, TDestination> Common => LazyInit(ref _common, () => new SafeDowncastingValueTranslator<TSource, TDestination>());

        private SafeDowncastingValueTranslator()
        {
        }

        public TDestination Translate(TSource value)
        {
            return value as TDestination;
        }

        public event EventHandler TranslationChanged
        {
            add { }
            remove { }
        }
    }
}
