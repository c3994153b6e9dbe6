/*
 * Presents a group of compression ratio cells as one cell whose Value is the children's average
 * rounded to one decimal. Child Value changes are relayed as a group Value change, and the group
 * selection info's SelectedChanged is relayed as a change of Selected. Both subscriptions are made
 * in the constructor and removed by Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class GroupCompressionRatioCellViewModel : PropertyChangedViewModel, IGroupCellViewModel, IDisposable
    {
        #region Fields

        private List<SingleCompressionRatioCellViewModel> _childVMs;
        private readonly GroupSelectionInfo _channelGroupSelectionInfo;

        #endregion

        #region Constructors

        public GroupCompressionRatioCellViewModel(IEnumerable<SingleCompressionRatioCellViewModel> childVMs, GroupSelectionInfo chanGroupSI)
        {
            // Children are copied into a private list, so later changes to the passed sequence are
            // not seen.
            _childVMs = new List<SingleCompressionRatioCellViewModel>();
            foreach (var child in childVMs)
            {
                _childVMs.Add(child);
                child.PropertyChanged += Child_PropertyChanged;
            }

            _channelGroupSelectionInfo = chanGroupSI;
            _channelGroupSelectionInfo.SelectedChanged += OnSelectedChanged;
        }

        #endregion

        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Value))
            {
                OnPropertyChanged(nameof(Value));
            }
        }

        #region Properties

        public double Value
        {
            get
            {
                // Needs at least one child, since Average throws on an empty list; children 1.2,
                // 1.5 and 1.6 average 1.4333 and show 1.4.
                return Math.Round(_childVMs.Average<SingleCompressionRatioCellViewModel>(vm => vm.Value), 1);
            }
        }

        public bool Selected
        {
            get
            {
                return _channelGroupSelectionInfo.Selected;
            }
        }

        #endregion

        #region IGroupCellViewModel Members

        /// <summary>
        /// Sets HoverSelected to the given value on every cell of every channel in the group.
        /// </summary>
        public void SetHoverSelectEnable(bool enable)
        {
            foreach (ProFit.Application.FittingViews.TableView.ChannelSelectionInfo csi in _channelGroupSelectionInfo.ChannelSelectionInfos)
            {
                csi.CellSelectionInfos.ForEach(itemCSI => itemCSI.HoverSelected = enable);
            }
        }
        /// <summary>
        /// The new value itself is ignored; Selected is read again from the group selection info.
        /// </summary>
        public void OnSelectedChanged(bool newValue)
        {
            OnPropertyChanged(nameof(Selected));
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _channelGroupSelectionInfo.SelectedChanged -= OnSelectedChanged;
            foreach (var child in _childVMs)
            {
                child.PropertyChanged -= Child_PropertyChanged;
            }
        }

        #endregion
    }
}
