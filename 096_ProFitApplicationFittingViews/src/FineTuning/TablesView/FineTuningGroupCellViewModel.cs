/*
 * A group cell view model for one fitting side and curve input level that relays its Fine Tuning
 * child cells' OCL+ state. After the base handling, a child raising InOclPlusRange makes the group
 * raise InOclPlusRange and ToolTip too. The group counts as in OCL+ range when any child is, and
 * only then shows the translated tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class FineTuningGroupCellViewModel : GroupCellViewModel
    {

        public FineTuningGroupCellViewModel(int groupIndex, FittingSide side,
            CurveInputLevel cil, IEnumerable<SingleCellViewModel> childVMs, CellGroupSelectionInfo cellGroupSelectionInfo)
            : base(groupIndex, childVMs, cellGroupSelectionInfo)
        {
            // Invariant formatting keeps the group index digits culture independent in the
            // automation name, so group 2 always ends in GroupIndex=2.
            AutomationId = FormattableString.Invariant($"FineTuningGroupCell_{side}_{cil}_GroupIndex={groupIndex}");
        }

        #region IGroupCellViewModel Members

        public override string AutomationId { get; }

        protected override void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Child_PropertyChanged(sender, e);

            // Update to OCLPlus ranges
            if (e.PropertyName == "InOclPlusRange")
            {
                OnPropertyChanged("InOclPlusRange");
                OnPropertyChanged("ToolTip");
            }
        }

        public CurveInputLevel CurveInputLevel
        {
            get
            {
                // Read from the group selection info passed to the constructor, which must be a
                // FineTuningCellGroupSelectionInfo.
                FineTuningCellGroupSelectionInfo ftcgsi = CellGroupSelectionInfo as FineTuningCellGroupSelectionInfo;
                return ftcgsi.CurveInputLevel;
            }
        }

        public bool InOclPlusRange
        {
            // Every child must be a FineTuningSingleCellViewModel; a group with no children is
            // never in range, so its ToolTip is null.
            get { return ChildCells.Any(cell => (cell as FineTuningSingleCellViewModel).InOclPlusRange); }
        }

        public string ToolTip
        {
            get
            {
                if (!InOclPlusRange) return null;

                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OclPlusAmplification_Tooltip);
            }
        }

        #endregion
    }
}
