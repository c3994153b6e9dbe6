/*
 * An integer adjustment stepped up and down across child adjustments. It exposes min and max flags
 * with their change events, step events, tooltip, undo and name-override text, and lists of the
 * children's hash codes and position indices.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public interface IMultiUpDownAdjustment : IAdjustment<int>
    {
        bool IsMax { get;  }

        bool IsMin { get; }

        string ToolTipTextBase { get; }

        string ToolTipTextWithSide { get; }

        string UndoText { get; }

        string? LocalizedAdjustmentNameOverride { get; }

        string? NormalizedAdjustmentNameOverride { get; }

        event EventHandler? Decremented;
        event EventHandler? Incremented;
        event EventHandler? IsMaxChanged;
        event EventHandler? IsMinChanged;
        event EventHandler? AnyChildPositionItemChanged;

        void OnSelectionChanged();

        List<int> GetChildAdjustmentHashCodes();

        List<int> GetChildAdjustmentPositionIndices();
    }
}
