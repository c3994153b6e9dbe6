/*
 * Narrows IFittingContext to a single Side, adding the instrument source that initialized the
 * context and visible preset indices as a membership test or a sequence.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.MVC
{
    public interface ISideFittingContext : IFittingContext
    {
        FittingInstrumentSource ContextInitializeInstrumentSource { get; }

        Side Side { get; }

        bool ContainsVisiblePresetIndex(int idx);

        IEnumerable<int> GetVisiblePresetIndices();
    }
}
