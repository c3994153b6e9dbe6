/*
 * Returns its input unchanged, typed as the base type. Common holds one lazily created instance
 * per type pair, and the protected constructor lets PassThroughValueTranslator derive from it.
 */
using System;
using static PRINOZO.Common.Extensions.System.ThreadSafe;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class UpcastingValueTranslator<TSource, TDestination> : IValueTranslator<TSource, TDestination> where TSource : TDestination
    {
        private static UpcastingValueTranslator<TSource, TDestination> _common;
        public static UpcastingValueTranslator<TSource, TDestination> Common => LazyInit(ref _common, () => new UpcastingValueTranslator<TSource, TDestination>());

        protected UpcastingValueTranslator()
        {
        }

        public TDestination Translate(TSource value)
        {
            return value;
        }

        public event EventHandler TranslationChanged
        {
            add { }
            remove { }
        }
    }
}
