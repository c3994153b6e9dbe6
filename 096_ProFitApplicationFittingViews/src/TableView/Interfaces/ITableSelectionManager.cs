using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.TableView.Interfaces;

/// <summary>
/// Selection of cells on the tuning table, including tracking the selected
/// cells and looking up different selection types (individual cells, rows,
/// columns, groups of columns, gogs), and helper methods for changing the
/// selection. Also drives the highlighting of the selected cells in the UI.
/// </summary>
internal interface ITableSelectionManager
{
    /// <summary>
    /// Selection data per channel, group and gog, used to map table cells to selections.
    /// </summary>
    List<ChannelSelectionInfo> AllChannelSelectionInfos { get; set; }

    List<GroupSelectionInfo> AllGroupSelectionInfos { get; set; }

    List<GogSelectionInfo> AllGogSelectionInfos { get; set; }

    List<string> GogHeaders { get; }

    List<int> GroupsPerGog { get; }

    List<int> ColumnsPerGroup { get; }

    /// <summary>
    /// When set, selection changes apply only to hover state.
    /// </summary>
    bool HoverSelectionChangesOnlyFlag { get; set; }


    /// <summary>
    /// Raised when the selection changes, unless suppressed by an open suppress context.
    /// </summary>
    event Action SelectedChanged;

    /// <summary>
    /// Returns the cell selections for the group at idxGroup.
    /// </summary>
    List<CellSelectionInfo> GetAllCellSelectionInfosForGroup(
        List<CellGroupSelectionInfo> cellGroupSelectionInfos,
        int idxGroup);

    /// <summary>
    /// Identifier is optional and defaults to null.
    /// </summary>
    List<CellSelectionInfo> GetCellSelectionInfosByIdentifier(
        object? infoListIdentifier = null);

    void ForEachCellGroupSelectionInfoList(Action<List<CellGroupSelectionInfo>> action);

    void ForEachCellSelectionInfo(Action<CellSelectionInfo> action);

    void DeselectAllCells();

    /// <summary>
    /// Clears hover selection only.
    /// </summary>
    void DeselectAllCells_HoverOnly();

    /// <summary>
    /// Check if every cell in a list of cell groups is selected e.g. the condition for a
    /// row selection.
    /// </summary>
    bool IsRowFullySelected(
        List<CellGroupSelectionInfo> cellGroupSelectionInfos);

    /// <summary>
    /// Toggle all cells defined by <paramref name="cellGroupSelectionInfos"/> from selected to deselected. 
    /// </summary>
    void ToggleSelectAllCellsForRow(
        List<CellGroupSelectionInfo> cellGroupSelectionInfos,
        bool? newValueOverride = null);

    /// <summary>
    /// Toggle all cells on the table from selected to deselected. 
    /// </summary>
    void ToggleSelectAllCells();

    /// <summary>
    /// Selects the cells in the span between the two given cells.
    /// </summary>
    void SelectAllBetweenCells(CellSelectionInfo cell1, CellSelectionInfo cell2);

    public void SelectAllBetweenChannels(
        ChannelSelectionInfo chan1,
        ChannelSelectionInfo chan2);

    /// <summary>
    /// Set a flag to suppress events fired by the selection manager until the returned context object is disposed.
    /// </summary>
    IDisposable AcquireSuppressSelectionChangedContext();
}
