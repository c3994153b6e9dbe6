/*
 * Combines the cells of one channel: the channel is selected only when all its cells are, and
 * hard-selected only when all are hard-selected. Each cell's channel event is wired to
 * FireSelectedChanged, which raises the channel's own SelectedChanged and then notifies the owning
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.TableView
{
    public class ChannelSelectionInfo : IDisposable
    {
        public List<CellSelectionInfo> CellSelectionInfos { get; private set; }

        public ChannelSelectionInfo(int index, int frequency, List<CellSelectionInfo> childVMs)
        {
            Index = index;
            Frequency = frequency;
            CellSelectionInfos = childVMs;
            foreach(var childVm in CellSelectionInfos)
            {
                childVm.FireParentChannelSelectedChangedAction += FireSelectedChanged;
            }
        }

        public bool Selected => CellSelectionInfos.All(child => child.Selected);

        public bool IsHardSelected() => CellSelectionInfos.All(child => child.IsHardSelected());

        public int Frequency { get; }

        public int Index { get; private set; }

        public event Action<bool> SelectedChanged;
        public event Action FireParentChannelGroupSelectedChangedAction;

        /// <summary>
        /// Runs once for each changed cell, so a change that touches n cells of this channel raises
        /// these events n times.
        /// </summary>
        private void FireSelectedChanged()
        {
            SelectedChanged?.Invoke(Selected);
            FireParentChannelGroupSelectedChangedAction?.Invoke();
        }

        public void Dispose()
        {
            SelectedChanged = null;
        }
    }
}
