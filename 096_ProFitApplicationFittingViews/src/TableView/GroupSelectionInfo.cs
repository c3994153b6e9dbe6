/*
 * Top link of the selection chain: a group counts as selected when all of its channels are. Each
 * channel's group notification re-raises this record's SelectedChanged with the recomputed value,
 * so a cell change travels from cell to channel to group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.TableView
{
    public class GroupSelectionInfo : IDisposable
    {
        public List<ChannelSelectionInfo> ChannelSelectionInfos { get; private set; }
        public GroupSelectionInfo(int index, List<ChannelSelectionInfo> childVMs)
        {
            Index = index;
            ChannelSelectionInfos = childVMs;
            foreach (var childVm in childVMs)
            {
                childVm.FireParentChannelGroupSelectedChangedAction += FireSelectedChanged;
            }
        }

        public int Index { get; private set; }

        public event Action<bool> SelectedChanged;

        public bool Selected
        {
            get { return ChannelSelectionInfos.All(child => child.Selected); }
        }

        /// <summary>
        /// Hard selection needs every cell of every channel persistently selected; hover alone
        /// never satisfies it.
        /// </summary>
        public bool IsHardSelected() => ChannelSelectionInfos.All(child => child.IsHardSelected());

        private void FireSelectedChanged()
        {
            SelectedChanged?.Invoke(Selected);
        }

        public void Dispose()
        {
            SelectedChanged = null;
        }
    }
}
