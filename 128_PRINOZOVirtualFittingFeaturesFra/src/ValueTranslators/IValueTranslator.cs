using System;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    /// <summary>
    /// Translates a value of one type into another; <see cref="TranslationChanged"/> tells that the same source would
    /// now translate differently.
    /// </summary>
    public interface IValueTranslator<TSource, TDestination>
    {
        TDestination Translate(TSource value);

        event EventHandler TranslationChanged;
    }
}
