/*
 * Builds memory selector view models around the current preset index. The property-changed handler
 * is optional, and the custom entry is included only when asked for.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ProFit.Application.FittingViews.Memories;

#nullable enable
public interface IPresetSelectorViewModelFactory
{
    IEnumerable<MemorySelectorViewModel> CreateMemories(
        int currentPresetIndex,
        PropertyChangedEventHandler? propertyChangedEventHandler = null,
        bool includeCustom  = false);
}
