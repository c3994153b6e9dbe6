// ReSharper disable CheckNamespace
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    /// <summary>
    /// Translator that casts a value to a subtype. The constraint TDestination : TSource is what
    /// permits the direct cast.
    /// </summary>
    public class DowncastingValueTranslator<TSource, TDestination> : IValueTranslator<TSource, TDestination>
        where TDestination : TSource
    {
        private static DowncastingValueTranslator<TSource, TDestination> _common;

        /// <summary>
        /// The private constructor makes Common the only way to get an instance: one shared
        /// instance per pair of type arguments, filled into _common by ThreadSafe.LazyInit.
        /// </summary>
        public static DowncastingValueTranslator<TSource, TDestination> Common =>
            ThreadSafe.LazyInit(ref _common, () => new DowncastingValueTranslator<TSource, TDestination>());

        private DowncastingValueTranslator()
        {
        }

        /// <summary>
        /// A non-null value that is not a TDestination throws InvalidCastException.
        /// </summary>
        public TDestination Translate(TSource value) => (TDestination)value;

        public event System.EventHandler TranslationChanged
        {
            // The cast never changes, so handlers are discarded and never called.
            add { }
            remove { }
        }
    }
}
