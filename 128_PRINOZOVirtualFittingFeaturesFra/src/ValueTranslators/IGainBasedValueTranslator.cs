using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    /// <summary>
    /// Translates between normalized and parameter gain values per channel, relative to absolute maximum values that
    /// can be replaced.
    /// </summary>
    public interface IGainBasedValueTranslator<T> : IValueTranslator<IReadOnlyList<T>, IReadOnlyList<T>>
    {
        IReadOnlyList<T> AbsoluteMaximumValues { set; }
    }
}
