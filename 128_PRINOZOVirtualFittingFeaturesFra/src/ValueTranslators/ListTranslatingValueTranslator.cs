/*
 * Lifts a single-element translator to whole lists by translating each element in turn. A null
 * list yields null rather than an empty list. Change-event subscriptions go straight to the
 * element translator, so handlers receive its sender.
 */
using System;
using System.Collections.Generic;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static PRINOZO.Common.Extensions.System.ReadOnlyListExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class ListTranslatingValueTranslator<TSourceElement, TDestinationElement> : IValueTranslator<IReadOnlyList<TSourceElement>, IReadOnlyList<TDestinationElement>>
    {
        private readonly IValueTranslator<TSourceElement, TDestinationElement> _elementTranslator;

        public ListTranslatingValueTranslator(IValueTranslator<TSourceElement, TDestinationElement> elementTranslator)
        {
            _elementTranslator = elementTranslator.ThrowIfNull(nameof(elementTranslator));
        }

        public IReadOnlyList<TDestinationElement> Translate(IReadOnlyList<TSourceElement> value)
        {
            if (value == null)
            {
                return null;
            }

            return value.SelectToReadOnlyList(_elementTranslator.Translate);
        }

        public event EventHandler TranslationChanged
        {
            add { _elementTranslator.TranslationChanged += value; }
            remove { _elementTranslator.TranslationChanged -= value; }
        }
    }
}
