/*
 * Tracks which cells of a table are selected and groups them into channels (one column of cells
 * across all rows), groups of channels and groups of groups (gogs) for range selection. Derived
 * classes supply the rows of cell groups and the identifier-to-cells maps; the base builds the
 * channel, group and gog lists from them in OrganizeGroups and applies bulk select, deselect and
 * toggle operations over them. Range operations run inside a counted suppression context, so the
 * SelectedChanged event, the hover flag reset and UpdateMediator run once, when the last open
 * context is disposed, rather than once per cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProFit.Application.FittingViews.TableView.Interfaces;
using ProFit.Application.FittingLogicCore;

using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.TableView.Implementation {
    public abstract class TableSelectionManager : ITableSelectionManager {
        #region Properties
        public List<ChannelSelectionInfo> AllChannelSelectionInfos { get; set; }
        public List<GroupSelectionInfo> AllGroupSelectionInfos { get; set; }
        public List<GogSelectionInfo> AllGogSelectionInfos { get; set; }

        /// <summary>
        /// These three lists are set only by the constructor and are stored as the caller's list
        /// objects, not copies.
        /// </summary>
        public List<string> GogHeaders { get; private set; }
        public List<int> GroupsPerGog { get; private set; }
        public List<int> ColumnsPerGroup { get; private set; }
        #endregion

        public event Action SelectedChanged;

        #region Selection Changed Event Suppressswitching
        private readonly object _activeSuppressionContextsCountLock = new object();
        /// <summary>
        /// Number of suppression contexts not yet disposed; while it is above zero,
        /// OnSelectedChanged does nothing.
        /// </summary>
        private int _activeSuppressionContextsCount = 0;
        /// <summary>
        /// Cleared to false each time the change event is actually raised.
        /// </summary>
        public bool HoverSelectionChangesOnlyFlag { get; set; }

        /// <summary>
        /// Disposal decrements the manager's count once; the reference is nulled after the first
        /// Dispose, so a repeated Dispose on the same context does not decrement again.
        /// </summary>
        private class SuppressSelectionChangedContext : IDisposable {
            private TableSelectionManager _selectionManager;
            public SuppressSelectionChangedContext(TableSelectionManager selectionManager) {
                _selectionManager = selectionManager;
            }
            public void Dispose() {
                _selectionManager?.ReleaseSuppressSelectionChangedContext();
                _selectionManager = null;
            }
        }
        #endregion

        public TableSelectionManager(List<int> columnsPerGroup,
                                     List<string> gogHeaders,
                                     List<int> groupsPerGOG) {
            ColumnsPerGroup = columnsPerGroup;
            GroupsPerGog = groupsPerGOG;
            GogHeaders = gogHeaders;
        }

        /// <summary>
        /// Builds the channel, group and gog lists from the rows returned by
        /// GetAllCellGroupSelectionInfos(true), so the derived class must be able to supply those
        /// rows before this runs. Every row needs, at each group index, a cell group with at least
        /// ColumnsPerGroup at that index cells, or the indexing throws.
        /// </summary>
        protected void OrganizeGroups() {
            AllChannelSelectionInfos = new List<ChannelSelectionInfo>();
            AllGroupSelectionInfos = new List<GroupSelectionInfo>();

            int numGroups = ColumnsPerGroup.Count;

            AllGogSelectionInfos = new List<GogSelectionInfo>();
            int currentGog = 0;
            GogSelectionInfo currentGogSelectionInfo = new GogSelectionInfo(currentGog);

            // chanCounter numbers channels across all groups; e.g. ColumnsPerGroup of [2, 3] gives
            // channels 0 and 1 in group 0 and channels 2, 3 and 4 in group 1.
            int chanCounter = 0;
            for (int groupIdx = 0; groupIdx < numGroups; groupIdx++) {
                var channeslInCurrentGroup = new List<ChannelSelectionInfo>();
                for (int channelIdx = 0; channelIdx < this.ColumnsPerGroup[groupIdx]; channelIdx++) {
                    List<CellSelectionInfo> combinedChannelInfo = new List<CellSelectionInfo>();
                    // A channel collects the cell at the same group and position from every row.
                    foreach (List<CellGroupSelectionInfo> rowInfo in GetAllCellGroupSelectionInfos(true)) {
                        combinedChannelInfo.Add(rowInfo[groupIdx].CellSelectionInfos[channelIdx]);
                    }

                    // The centre frequency comes from the first row's cell, so at least one row
                    // must exist or this throws; frequencies in the other rows are not compared.
                    int centerFreq = combinedChannelInfo[0].CenterFrequency;
                    var channelSelectionInfo = new ChannelSelectionInfo(chanCounter, centerFreq, combinedChannelInfo);
                    chanCounter++;
                    this.AllChannelSelectionInfos.Add(channelSelectionInfo);
                    channeslInCurrentGroup.Add(channelSelectionInfo);
                }
                var currentGroupSelectionInfo = new GroupSelectionInfo(groupIdx, channeslInCurrentGroup);
                AllGroupSelectionInfos.Add(currentGroupSelectionInfo);
                currentGogSelectionInfo.GroupSelectionInfos.Add(currentGroupSelectionInfo);
                // A gog is closed once it holds as many groups as GroupsPerGog gives for it; e.g.
                // GroupsPerGog of [2, 1] with three groups gives gog 0 with groups 0 and 1 and gog
                // 1 with group 2. A last gog that never reaches its count is not added, and too
                // few entries in GroupsPerGog make the indexing throw.
                if (currentGogSelectionInfo.GroupSelectionInfos.Count == GroupsPerGog[currentGog]) {
                    AllGogSelectionInfos.Add(currentGogSelectionInfo);
                    currentGog++;
                    currentGogSelectionInfo = new GogSelectionInfo(currentGog);
                }
            }
        }

        public abstract IEnumerable<List<CellGroupSelectionInfo>> GetAllCellGroupSelectionInfos(bool toggleAll = false);

        /// <summary>
        /// The context batches every per-cell change into a single SelectedChanged when it is
        /// disposed.
        /// </summary>
        public void DeselectAllCells() {
            using (this.AcquireSuppressSelectionChangedContext()) {
                this.ForEachCellSelectionInfo(csi => csi.Selected = false);
            }
        }
        /// <summary>
        /// Runs without a suppression context, unlike DeselectAllCells.
        /// </summary>
        public void DeselectAllCells_HoverOnly() {
            this.ForEachCellSelectionInfo(csi => csi.HoverSelected = false);
        }

        /// <summary>
        /// Selects every channel from one endpoint to the other, inclusive, in
        /// AllChannelSelectionInfos order, whichever argument comes first; the flag flips on each
        /// endpoint, so with channels 0 to 4 and endpoints 3 and 1, channels 1, 2 and 3 end up
        /// selected.
        /// </summary>
        public void SelectAllBetweenChannels(ChannelSelectionInfo chan1, ChannelSelectionInfo chan2) {
            using (this.AcquireSuppressSelectionChangedContext()) {
                // The nested DeselectAllCells opens a second context; the count only returns to
                // zero when the outer using ends, so one event fires for the whole operation.
                this.DeselectAllCells();

                bool betweenChannels = false;
                foreach (ChannelSelectionInfo csi in this.AllChannelSelectionInfos) {
                    if (csi == chan1 || csi == chan2) {
                        if (!betweenChannels) {
                            betweenChannels = true;
                        } else {
                            betweenChannels = false;
                        }
                        csi.CellSelectionInfos.ForEach(si => si.Selected = true);
                    } else {
                        csi.CellSelectionInfos.ForEach(si => si.Selected = betweenChannels);
                    }
                }
            }
        }

        /// <summary>
        /// Visits only the rows that GetAllCellGroupSelectionInfos returns when toggleAll is false.
        /// </summary>
        public void ForEachCellSelectionInfo(Action<CellSelectionInfo> action) {
            this.ForEachCellGroupSelectionInfoList(list => {
                foreach (CellGroupSelectionInfo cellGroupSelectionInfo in list) {
                    foreach (CellSelectionInfo cellSelectionInfo in cellGroupSelectionInfo.CellSelectionInfos) {
                        action(cellSelectionInfo);
                    }
                }
            });
        }

        #region Cross-thread Selection State Info Accessing
        public abstract Dictionary<object, List<CellSelectionInfo>> GetIdentifierCellSelectionInfosMap();

        public abstract List<CellSelectionInfo> GetCellSelectionInfosByIdentifier(object infoListIdentifier = null);

        public abstract List<CellSelectionInfo> GetCellSelectionInfosByCell(CellSelectionInfo cell);
        #endregion

        /// <summary>
        /// Tests IsHardSelected rather than Selected; an empty row counts as fully selected.
        /// </summary>
        public bool IsRowFullySelected(List<CellGroupSelectionInfo> cellGroupSelectionInfos) {
            foreach (CellGroupSelectionInfo cgsi in cellGroupSelectionInfos) {
                foreach (CellSelectionInfo csi in cgsi.CellSelectionInfos) {
                    if (!csi.IsHardSelected()) { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Selects by position within the list that contains cell1, from cell1's index up to
        /// cell2's; e.g. indexes 2 and 5 select cells 2 to 5. If cell2 lies before cell1 or either
        /// index is -1, the loop does not run and the call only clears the selection.
        /// </summary>
        public virtual void SelectAllBetweenCells(CellSelectionInfo cell1, CellSelectionInfo cell2) {
            List<CellSelectionInfo> cellSelectionInfos = this.GetCellSelectionInfosByCell(cell1);
            using (this.AcquireSuppressSelectionChangedContext()) {
                this.DeselectAllCells();

                int firstIndex = cellSelectionInfos.IndexOf(cell1);
                int secondIndex = cellSelectionInfos.IndexOf(cell2);

                for (int i = firstIndex; i <= secondIndex && i != -1; i++) {
                    cellSelectionInfos[i].Selected = true;
                }
            }
        }

        /// <summary>
        /// With no override the row toggles: all cells are selected unless every one is already
        /// hard-selected, in which case all are cleared. No suppression context is opened here.
        /// </summary>
        public void ToggleSelectAllCellsForRow(List<CellGroupSelectionInfo> cellGroupSelectionInfos, bool? newValueOverride = null) {
            bool shouldSelectCell = newValueOverride ?? !this.IsRowFullySelected(cellGroupSelectionInfos);

            foreach (CellGroupSelectionInfo cgsi in cellGroupSelectionInfos) {
                foreach (CellSelectionInfo csi in cgsi.CellSelectionInfos) {
                    csi.Selected = shouldSelectCell;
                }
            }
        }

        /// <summary>
        /// idxGroup indexes the list directly, so an out-of-range value throws.
        /// </summary>
        public List<CellSelectionInfo> GetAllCellSelectionInfosForGroup(List<CellGroupSelectionInfo> cellGroupSelectionInfos, int idxGroup) {
            return cellGroupSelectionInfos[idxGroup].CellSelectionInfos;
        }

        /// <summary>
        /// Reports whether anything is hard-selected and which identifier it belongs to. The out
        /// value starts as CurveInputLevel.Audio and keeps it when a channel is hard-selected or
        /// nothing is; otherwise it becomes the key of the first map entry, in the dictionary's
        /// enumeration order, that holds a hard-selected cell.
        /// </summary>
        public bool GetCurrentSelectionCIL(out object infoListIdentifier) {
            infoListIdentifier = CurveInputLevel.Audio;

            // Channel selections take precedence over cell selections because these relate to extended range
            ChannelSelectionInfo channelSelection = AllChannelSelectionInfos.FirstOrDefault(si => si.IsHardSelected());

            if (channelSelection != null) {
                return true;
            }

            foreach (KeyValuePair<object, List<CellSelectionInfo>> kvp in GetIdentifierCellSelectionInfosMap()) {
                object k = kvp.Key;
                bool selectedCellFound = kvp.Value.Any(csi => csi.IsHardSelected());
                if (selectedCellFound) {
                    infoListIdentifier = k;
                    return true;
                }
            }

            return false;
        }

        public void ForEachCellGroupSelectionInfoList(Action<List<CellGroupSelectionInfo>> action) {
            foreach (List<CellGroupSelectionInfo> list in this.GetAllCellGroupSelectionInfos(false)) {
                action(list);
            }
        }

        /// <summary>
        /// Rows are fetched with toggleAll true and the sequence is enumerated twice, once by All
        /// and once by the loop. If every row is fully selected all cells are cleared; otherwise
        /// all are selected.
        /// </summary>
        public void ToggleSelectAllCells() {
            IEnumerable<List<CellGroupSelectionInfo>> allInfos = this.GetAllCellGroupSelectionInfos(true);
            bool fullySelected = allInfos.All(x => this.IsRowFullySelected(x));
            foreach (List<CellGroupSelectionInfo> allInfo in allInfos) {
                this.ToggleSelectAllCellsForRow(allInfo, !fullySelected);
            }
        }

        public abstract void UpdateMediator();

        /// <summary>
        /// Whether anything happens depends only on the suppression count; when raised, listeners
        /// run first, then the hover flag is cleared and UpdateMediator is called.
        /// </summary>
        protected void OnSelectedChanged(bool fire) {
            // Raise selection changed event only if suppression contexts are not active.
            if (!this.IsSuppressingSelectedChangedEvent()) {
                this.SelectedChanged?.Invoke();
                this.HoverSelectionChangesOnlyFlag = false;
                this.UpdateMediator();
            }
        }

        /// <summary>
        /// The caller must dispose the returned object, usually through using; an undisposed
        /// context keeps the count above zero and blocks every later change event.
        /// </summary>
        public IDisposable AcquireSuppressSelectionChangedContext() {
            lock (this._activeSuppressionContextsCountLock) {
                var context = new SuppressSelectionChangedContext(this);
                this._activeSuppressionContextsCount++;
                return context;
            }
        }

        /// <summary>
        /// OnSelectedChanged runs while the lock is held, so event handlers and UpdateMediator
        /// execute inside it; C# locks are reentrant on one thread, so their own acquire or release
        /// calls on this manager do not deadlock.
        /// </summary>
        private void ReleaseSuppressSelectionChangedContext() {
            lock (this._activeSuppressionContextsCountLock) {
                this._activeSuppressionContextsCount--;
                if (this._activeSuppressionContextsCount == 0) {
                    // When suppression contexts release, if we drop to zero contexts, raise the suppressed event.
                    this.OnSelectedChanged(fire: true);
                }
            }
        }

        private bool IsSuppressingSelectedChangedEvent() {
            lock (this._activeSuppressionContextsCountLock) {
                return this._activeSuppressionContextsCount > 0;
            }
        }
    }
}
