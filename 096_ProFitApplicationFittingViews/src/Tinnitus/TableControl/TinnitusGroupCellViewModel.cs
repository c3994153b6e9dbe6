/*
 * Creates a tinnitus table group cell that behaves like the base group cell but exposes an
 * automation identifier built from the fitting side and the group index.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingViews.TableView;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Tinnitus.TableControl
{
    public class TinnitusGroupCellViewModel: GroupCellViewModel
    {
        public TinnitusGroupCellViewModel(int groupIndex, FittingSide side, IEnumerable<SingleCellViewModel> childVMs, CellGroupSelectionInfo cellGroupSelectionInfo) : base(groupIndex, childVMs, cellGroupSelectionInfo)
        {
            // For side value S and group 2 this reads TinnitusGroupCell_S_GroupIndex=2, and
            // invariant formatting keeps it the same in every culture.
            AutomationId = FormattableString.Invariant($"TinnitusGroupCell_{side}_GroupIndex={groupIndex}");
        }
        public override string AutomationId { get; }
    }
}
