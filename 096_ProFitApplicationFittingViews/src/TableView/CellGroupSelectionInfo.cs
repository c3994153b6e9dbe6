/*
 * Builds one selection record per center frequency and treats the group as selected only when
 * every one of those cells is selected. Each cell is given the group's change callback, so any
 * change to a single cell re-raises the group's SelectedChanged with the recomputed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.TableView
{
    public class CellGroupSelectionInfo : IDisposable
    {
        public List<CellSelectionInfo> CellSelectionInfos { get; protected set; }

        public CellGroupSelectionInfo(List<int> centerFrequencies, List<double> lowFrequencies, List<double> highFrequencies)
        {
            CreateCellSelectionInfos(centerFrequencies, lowFrequencies, highFrequencies);
        }

        protected virtual void CreateCellSelectionInfos(List<int> centerFrequencies, List<double> lowFrequencies, List<double> highFrequencies)
        {
            // lowFrequencies and highFrequencies are read at the same position as
            // centerFrequencies, so each must hold at least as many entries. The index given to
            // each cell is its position in this list.
            CellSelectionInfos = new List<CellSelectionInfo>();
            var i = 0;
            foreach (var centerFreq in centerFrequencies)
            {
                CellSelectionInfos.Add(new CellSelectionInfo(i, centerFreq, lowFrequencies[i], highFrequencies[i],
                    FireSelectedChanged));
                i++;
            }
        }

        public bool Selected => CellSelectionInfos.All(child => child.Selected);

        public bool IsHardSelected() => CellSelectionInfos.All(child => child.IsHardSelected());

        protected void FireSelectedChanged()
        {
            SelectedChanged?.Invoke(Selected);
        }

        public event Action<bool> SelectedChanged;

        public void Dispose()
        {
            SelectedChanged = null;
        }
    }
}
