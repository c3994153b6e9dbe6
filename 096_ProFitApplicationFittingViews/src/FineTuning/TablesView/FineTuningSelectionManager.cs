/*
 * Builds and owns the selection state for the Fine Tuning table. For every channel group it
 * creates one group selection info per curve input level (Loud, Average, Soft, MaxOutput) and
 * flattens their cells into one list per level. Lookups by level, by cell or over all groups hand
 * those lists to the base selection manager. Group SelectedChanged events are wired in the
 * constructor and released by Dispose, while the mediator subscriptions are added and removed
 * separately through AttachToEvents and DetachFromEvents. UpdateMediator copies the soft and loud
 * selection and hover flags into the music cues mediator and then fires its notifications.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView.Implementation;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    /// <summary>
    ///     This class is a sub-class of TableSelectionManager that assists in the selection of Fine Tuning cells.
    /// </summary>
    public class FineTuningSelectionManager : TableSelectionManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// Receives the soft and loud selection and hover flags in UpdateMediator, and raises the
        /// index-changed events that lead the handlers below to deselect all cells.
        /// </summary>
        private readonly IMusicCuesMediator _musicCuesMediator;

        #endregion

        #region Constructors

        /// <summary>
        ///     FineTuningSelectionManager constructor
        /// </summary>
        /// <param name="fi">Fitting instrument containing hearing aids and the product.</param>
        /// <param name="columnsPerGroup">Number of columns in each group.</param>
        /// <param name="gogHeaders">Names of Group of Groups</param>
        /// <param name="groupsPerGOG"> Number of Group of Groups </param>
        public FineTuningSelectionManager(IFittingInstrument fi, List<int> columnsPerGroup,
            List<string> gogHeaders, List<int> groupsPerGOG, IMusicCuesMediator musicCuesMediator)
            : base(columnsPerGroup, gogHeaders, groupsPerGOG)
        {
            _musicCuesMediator = musicCuesMediator;

            // Create selection info
            LoudGroupsSelectionInfoList = new List<CellGroupSelectionInfo>();
            AverageGroupsSelectionInfoList = new List<CellGroupSelectionInfo>();
            SoftGroupsSelectionInfoList = new List<CellGroupSelectionInfo>();
            MaxOutputGroupsSelectionInfoList = new List<CellGroupSelectionInfo>();
            // The cell lists are flat: after the loop each holds one entry per channel across all
            // groups, in channel order.
            LoudCellSelectionInfoList = new List<CellSelectionInfo>();
            AverageCellSelectionInfoList = new List<CellSelectionInfo>();
            SoftCellSelectionInfoList = new List<CellSelectionInfo>();
            MaxOutputCellSelectionInfoList = new List<CellSelectionInfo>();

            var channelConf = fi.VirtualHearingAid.ChannelConfiguration;
            // productChannels counts the product's channels, so MaxChannelIndex is the last valid
            // channel index; 16 channels give 15.
            int productChannels = channelConf.MecoProductChannels.Count;

            // This aids in treating loud input levels differently from regular.
            MaxChannelIndex = productChannels - 1;

            // Do the single cells
            int channelCount = 0;
            // channelCount keeps running across groups, so each group takes the next
            // ColumnsPerGroup[group] channels: ColumnsPerGroup [2, 3] gives group 0 channels 0 and
            // 1 and group 1 channels 2, 3 and 4. The sum of ColumnsPerGroup must not exceed the
            // product channel count, or the channel indexer throws.
            for (int group = 0; group < ColumnsPerGroup.Count; group++)
            {
                // Fresh frequency lists are built for each group, and the four level infos created
                // below for this group are all passed these same list instances.
                List<int> centerFrequencies = new List<int>();
                List<double> lowFrequencies = new List<double>();
                List<double> highFrequencies = new List<double>();

                for (int groupedChannel = 0; groupedChannel < ColumnsPerGroup[group]; groupedChannel++)
                {
                    centerFrequencies.Add(channelConf.MecoProductChannels[channelCount]
                        .ModelCenterFrequency);
                    lowFrequencies.Add(channelConf.MecoProductChannels[channelCount].LowFrequency);
                    highFrequencies.Add(channelConf.MecoProductChannels[channelCount].HighFrequency);
                    channelCount++;
                }

                // Each level gets its own group info over the same channels, always with both CR
                // flags false, so each level keeps its own selection objects.
                FineTuningCellGroupSelectionInfo ftcgsi;

                ftcgsi = new FineTuningCellGroupSelectionInfo(CurveInputLevel.Loud, false,
                    false, centerFrequencies, lowFrequencies, highFrequencies);
                LoudGroupsSelectionInfoList.Add(ftcgsi);
                LoudCellSelectionInfoList.AddRange(ftcgsi.CellSelectionInfos);
                // Every group info of every level reports its selection changes to the same base
                // OnSelectedChanged handler; Dispose removes these subscriptions.
                ftcgsi.SelectedChanged += OnSelectedChanged;


                ftcgsi = new FineTuningCellGroupSelectionInfo(CurveInputLevel.Average, false,
                    false, centerFrequencies, lowFrequencies, highFrequencies);
                AverageGroupsSelectionInfoList.Add(ftcgsi);
                AverageCellSelectionInfoList.AddRange(ftcgsi.CellSelectionInfos);
                ftcgsi.SelectedChanged += OnSelectedChanged;


                ftcgsi = new FineTuningCellGroupSelectionInfo(CurveInputLevel.Soft, false,
                    false, centerFrequencies, lowFrequencies, highFrequencies);

                SoftGroupsSelectionInfoList.Add(ftcgsi);
                SoftCellSelectionInfoList.AddRange(ftcgsi.CellSelectionInfos);
                ftcgsi.SelectedChanged += OnSelectedChanged;

                ftcgsi = new FineTuningCellGroupSelectionInfo(CurveInputLevel.MaxOutput, false, false,
                    centerFrequencies, lowFrequencies, highFrequencies);
                MaxOutputGroupsSelectionInfoList.Add(ftcgsi);
                MaxOutputCellSelectionInfoList.AddRange(ftcgsi.CellSelectionInfos);
                ftcgsi.SelectedChanged += OnSelectedChanged;
            }

            // Runs only once all four group and cell lists are filled for every group.
            OrganizeGroups();
        }

        #endregion

        #region Properties
        // ReSharper disable once UnusedMember.Global
        public List<CellGroupSelectionInfo> LoudGroupsSelectionInfoList { get; private set; }
        // ReSharper disable once MemberCanBePrivate.Global
        public List<CellGroupSelectionInfo> AverageGroupsSelectionInfoList { get; private set; }
        public List<CellGroupSelectionInfo> SoftGroupsSelectionInfoList { get; private set; }
        public List<CellGroupSelectionInfo> MaxOutputGroupsSelectionInfoList { get; private set; }
        public List<CellSelectionInfo> LoudCellSelectionInfoList { get; private set; }
        public List<CellSelectionInfo> AverageCellSelectionInfoList { get; private set; }
        public List<CellSelectionInfo> SoftCellSelectionInfoList { get; private set; }
        public List<CellSelectionInfo> MaxOutputCellSelectionInfoList { get; private set; }
        public int MaxChannelIndex { get; private set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unhooks OnSelectedChanged from every group info of the four levels; the mediator
        /// handlers are removed only by DetachFromEvents.
        /// </summary>
        public void Dispose()
        {
            // Release all events.
            foreach (CellGroupSelectionInfo cgsi in LoudGroupsSelectionInfoList)
            {
                cgsi.SelectedChanged -= OnSelectedChanged;
            }

            foreach (CellGroupSelectionInfo cgsi in AverageGroupsSelectionInfoList)
            {
                cgsi.SelectedChanged -= OnSelectedChanged;
            }

            foreach (CellGroupSelectionInfo cgsi in SoftGroupsSelectionInfoList)
            {
                cgsi.SelectedChanged -= OnSelectedChanged;
            }

            foreach (CellGroupSelectionInfo cgsi in MaxOutputGroupsSelectionInfoList)
            {
                cgsi.SelectedChanged -= OnSelectedChanged;
            }
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Changes tagged as coming from the table are ignored, and UpdateMediator tags its own
        /// notifications that way; changes from any other source clear the whole table selection.
        /// </summary>
        private void MusicCuesMediator_SelectedSoftIndexesChanged(object o, MusicSelectionChangedEventArgs e)
        {
            if (e.Source == MusicSelectionChangedSource.Table)
                return;

            // Deselct all cells.
            DeselectAllCells();
        }

        /// <summary>
        /// Same rule as the soft handler: only changes from sources other than the table deselect
        /// all cells.
        /// </summary>
        private void MusicCuesMediator_SelectedLoudIndexesChanged(object o, MusicSelectionChangedEventArgs e)
        {
            if (e.Source == MusicSelectionChangedSource.Table)
                return;

            // Deselct all cells.
            DeselectAllCells();
        }

        /// <summary>
        /// Keys are boxed CurveInputLevel values for the four levels, with no entry for None; the
        /// values are the live cell lists, not copies.
        /// </summary>
        public override Dictionary<object, List<CellSelectionInfo>> GetIdentifierCellSelectionInfosMap()
        {
            var infoListDict = new Dictionary<object, List<CellSelectionInfo>> {
                { CurveInputLevel.Soft, SoftCellSelectionInfoList },
                { CurveInputLevel.Average, AverageCellSelectionInfoList },
                { CurveInputLevel.Loud, LoudCellSelectionInfoList },
                { CurveInputLevel.MaxOutput, MaxOutputCellSelectionInfoList }
            };
            return infoListDict;
        }

        /// <summary>
        /// Maps a CurveInputLevel to its live flat cell list. None and null both give a new empty
        /// list, so edits to it are not kept; an undefined enum value throws
        /// InvalidOperationException, and any other identifier type throws ArgumentException.
        /// </summary>
        public override List<CellSelectionInfo> GetCellSelectionInfosByIdentifier(object infoListIdentifier = null)
        {
            if (infoListIdentifier is CurveInputLevel)
                switch ((CurveInputLevel)infoListIdentifier)
                {
                    case CurveInputLevel.Soft:
                        return SoftCellSelectionInfoList;
                    case CurveInputLevel.Average:
                        return AverageCellSelectionInfoList;
                    case CurveInputLevel.Loud:
                        return LoudCellSelectionInfoList;
                    case CurveInputLevel.MaxOutput:
                        return MaxOutputCellSelectionInfoList;
                    case CurveInputLevel.None:
                        return new List<CellSelectionInfo>();
                    default:
                        throw new System.InvalidOperationException();
                }
            else if (infoListIdentifier == null)
                return new List<CellSelectionInfo>();
            else
                throw new ArgumentException("infoListIdentifier");
            
        }

        /// <summary>
        /// Finds which level list holds the cell, testing Soft, Average, Loud and MaxOutput in that
        /// order with List.Contains; a cell found in none of them gets a new empty list.
        /// </summary>
        public override List<CellSelectionInfo> GetCellSelectionInfosByCell(CellSelectionInfo cell)
        {
            // Is this a Soft or loud cell type?
            if (SoftCellSelectionInfoList.Contains(cell))
            {
                return SoftCellSelectionInfoList;
            }
            if (AverageCellSelectionInfoList.Contains(cell))
            {
                return AverageCellSelectionInfoList;
            }
            if (LoudCellSelectionInfoList.Contains(cell))
            {
                return LoudCellSelectionInfoList;
            }
            if (MaxOutputCellSelectionInfoList.Contains(cell))
            {
                return MaxOutputCellSelectionInfoList;
            }

            return new List<CellSelectionInfo>();
        }

        /// <summary>
        /// Lists come in Loud, Average, Soft order; MaxOutput is appended only when toggleAll is
        /// false, so a toggle-all pass leaves the MaxOutput groups out.
        /// </summary>
        public override IEnumerable<List<CellGroupSelectionInfo>> GetAllCellGroupSelectionInfos(bool toggleAll = false)
        {

            List<List<CellGroupSelectionInfo>> selectableCGSIS = new List<List<CellGroupSelectionInfo>>
            {
                LoudGroupsSelectionInfoList,
                AverageGroupsSelectionInfoList,
                SoftGroupsSelectionInfoList
            };

            if (!toggleAll)
                selectableCGSIS.Add(MaxOutputGroupsSelectionInfoList);

            return selectableCGSIS;
        }

        /// <summary>
        /// Gets the grouped selection info for the level of fine tuning (soft, average, etc).
        /// </summary>
        /// <param name="cil">The input level whose grouped selection info is returned.</param>
        /// <returns>List of grouped selection info for the given input level.</returns>
        public List<CellGroupSelectionInfo> GetGroupSelectionInfoListFromInputLevel(CurveInputLevel cil)
        {
            // Unlike GetCellSelectionInfosByIdentifier, None is not accepted here and throws
            // InvalidOperationException like any other unlisted value.
            switch (cil)
            {
                case CurveInputLevel.Loud:
                    return LoudGroupsSelectionInfoList;
                case CurveInputLevel.Average:
                    return AverageGroupsSelectionInfoList;
                case CurveInputLevel.Soft:
                    return SoftGroupsSelectionInfoList;
                case CurveInputLevel.MaxOutput:
                    return MaxOutputGroupsSelectionInfoList;
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Range selection is handed to the base only when both ends are Fine Tuning cells;
        /// otherwise the call does nothing.
        /// </summary>
        public override void SelectAllBetweenCells(CellSelectionInfo cell1, CellSelectionInfo cell2)
        {
            var ftCell1 = cell1 as FineTuningCellSelectionInfo;
            var ftCell2 = cell2 as FineTuningCellSelectionInfo;
            if (ftCell1 != null && ftCell2 != null)
            {
                base.SelectAllBetweenCells(ftCell1, ftCell2);
            }
        }

        /// <summary>
        /// The mediator lists are refreshed before any event fires, so handlers read the current
        /// flags; the selected notification is tagged as coming from the table, a source the
        /// deselect handlers above skip.
        /// </summary>
        public override void UpdateMediator()
        {
            UpdateMusicCuesMediator();
            
            _musicCuesMediator.FireHoveredIndexesChanged();
            _musicCuesMediator.FireSelectedIndexesChanged(MusicSelectionChangedSource.Table);
        }
        #endregion
        #region Private Implementation

        /// <summary>
        ///     Attaches to the events from the mediator.
        /// </summary>
        public void AttachToEvents()
        {
            // Each call adds one subscription per event, so calls have to be paired one to one
            // with DetachFromEvents.
            _musicCuesMediator.SelectedSoftIndexesChanged += MusicCuesMediator_SelectedSoftIndexesChanged;
            _musicCuesMediator.SelectedLoudIndexesChanged += MusicCuesMediator_SelectedLoudIndexesChanged;
        }

        /// <summary>
        ///     Detataches to the evnets from the mediator.
        /// </summary>
        public void DetachFromEvents()
        {
            _musicCuesMediator.SelectedSoftIndexesChanged -= MusicCuesMediator_SelectedSoftIndexesChanged;
            _musicCuesMediator.SelectedLoudIndexesChanged -= MusicCuesMediator_SelectedLoudIndexesChanged;
        }

        /// <summary>
        ///     Updates the mediator.
        /// </summary>
        private void UpdateMusicCuesMediator()
        {
            // Grab the soft cells.
            var softCells = GetCellSelectionInfosByIdentifier(CurveInputLevel.Soft);

            // Update all the mediator soft cells.
            var selectedSoftIndexes = new List<bool>();
            // Both lists get one entry per soft cell in flat channel order, so index i matches
            // channel i; three soft cells with only the middle one hard-selected give selected
            // [false, true, false].
            var hoveredSoftIndexes = new List<bool>();
            foreach (var cell in softCells)
            {
                if (cell.IsHardSelected())
                {
                    selectedSoftIndexes.Add(true);
                }
                else
                {
                    selectedSoftIndexes.Add(false);
                }

                // The hover flag is worked out independently of the selected flag, from
                // IsHoverSelectedOnly.
                if (cell.IsHoverSelectedOnly())
                {
                    hoveredSoftIndexes.Add(true);
                }
                else
                {
                    hoveredSoftIndexes.Add(false);
                }
            }

            // The mediator gets new list instances on each update rather than edits to the earlier
            // ones.
            _musicCuesMediator.SelectedSoftIndexes = selectedSoftIndexes;
            _musicCuesMediator.HoveredSoftIndexes = hoveredSoftIndexes;

            // Grab the loud cells.
            var loudCells = GetCellSelectionInfosByIdentifier(CurveInputLevel.Loud);

            // Update all the mediator loud cells.
            var selectedLoudIndexes = new List<bool>();
            var hoveredLoudIndexes = new List<bool>();
            // Loud cells follow the same per-channel layout as the soft ones; Average and
            // MaxOutput selections are not sent to the mediator.
            foreach (var cell in loudCells)
            {
                if (cell.IsHardSelected())
                {
                    selectedLoudIndexes.Add(true);
                }
                else
                {
                    selectedLoudIndexes.Add(false);
                }

                if (cell.IsHoverSelectedOnly())
                {
                    hoveredLoudIndexes.Add(true);
                }
                else
                {
                    hoveredLoudIndexes.Add(false);
                }
            }

            _musicCuesMediator.SelectedLoudIndexes = selectedLoudIndexes;
            _musicCuesMediator.HoveredLoudIndexes = hoveredLoudIndexes;
        }

        #endregion
    }
}
