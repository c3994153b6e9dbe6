/*
 * Base view model for a cell that stands for several single cells. Its Value is the rounded mean
 * of the children, and it forwards child "Value" changes and the group selection record's changes
 * as property notices. Subclasses provide the AutomationId. Dispose detaches the group and child
 * subscriptions made in the constructor.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ProFit.Application.FittingViews.TableView
{
    public abstract class GroupCellViewModel : PropertyChangedViewModel, IGroupCellViewModel
    {
        #region Fields

        protected List<SingleCellViewModel> _childVMs;

        #endregion

        #region Properties

        public abstract string AutomationId { get;}

        #endregion

        #region Constructors

        public GroupCellViewModel(int groupIndex, IEnumerable<SingleCellViewModel> childVMs, CellGroupSelectionInfo cellGroupSelectionInfo)
        {
            // The children are copied into a private list, so later changes to the passed sequence
            // are not seen here.
            _childVMs = new List<SingleCellViewModel>();
            foreach(var childVM in childVMs)
            {
                _childVMs.Add(childVM);
                childVM.PropertyChanged += Child_PropertyChanged;
            }

            this.CellGroupSelectionInfo = cellGroupSelectionInfo;
            this.CellGroupSelectionInfo.SelectedChanged += OnSelectedChanged;
        }
        #endregion

        protected virtual void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
                OnPropertyChanged("Value");
        }

        #region Base Class Implementations

        /// <summary>
        /// Round(Average(ChildVMs.Value))
        /// </summary>
        public double Value
        {
            get
            {
                // Math.Round with zero digits rounds halves to even: children 2 and 3 average 2.5
                // and give 2, while 3 and 4 average 3.5 and give 4. With no children, Average
                // throws.
                return Math.Round(_childVMs.Average(vm => vm.Value), 0);
            }
        }
        public CellGroupSelectionInfo CellGroupSelectionInfo { get; }

        public bool HoverSelectedOnly
        {
            get { return CellGroupSelectionInfo.Selected && !CellGroupSelectionInfo.IsHardSelected(); }
        }
        public bool Selected { get { return CellGroupSelectionInfo.Selected; } }
        public void SetHoverSelectEnable(bool enable)
        {
            // Each cell whose flag changes fires the group's callback, so hovering a group of n
            // cells can raise SelectedChanged up to n times. The group may only turn selected once
            // the last cell is set.
            CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.HoverSelected = enable);
        }

        public void OnSelectedChanged(bool newValue)
        {
            OnPropertyChanged("Selected");
            OnPropertyChanged("HoverSelectedOnly");
        }

        #endregion
        #region IGroupCellViewModel Implementations
        public IEnumerable<SingleCellViewModel> ChildCells { get { return _childVMs; } }

        public void Dispose()
        {
            CellGroupSelectionInfo.SelectedChanged -= OnSelectedChanged;
            foreach (var vm in _childVMs)
            {
                vm.PropertyChanged -= Child_PropertyChanged;
            }
        }
        #endregion
    }
}
