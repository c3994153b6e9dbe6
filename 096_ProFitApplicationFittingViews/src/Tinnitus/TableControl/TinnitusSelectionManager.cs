/*
 * Builds table selection state for tinnitus cues from the fitting instrument's tinnitus product
 * channels and keeps it in step with a shared cues mediator. The constructor splits the cues into
 * column groups, subscribes to each group's selection changes and then calls OrganizeGroups.
 * UpdateMediator pushes per-cell selected and hovered flags to the mediator and fires its events
 * tagged as coming from the table. Selection events the mediator raises from any other source
 * clear the table's selection. Dispose detaches the mediator handler, and keyboard input moves a
 * hard selection one band left or right, clamped at the ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;
using ProFit.Application.FittingViews.TableView.Implementation;
using ProFit.Application.FittingViews.TableView.Interfaces;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Tinnitus.TableControl
{
  /// <summary>
  /// Minimal implementation of TableSelectionManager for dealing with Tinnitus Cues.
  /// </summary>
  public class TinnitusSelectionManager : TableSelectionManager, ITableKeyboardInputManager, IDisposable
  {
    /// <summary>
    /// Shared with the other cue views; the handler attached in the constructor stays attached
    /// until Dispose.
    /// </summary>
    private ITinnitusCuesMediator _tinnitusCuesMediator;

    public List<CellGroupSelectionInfo> StimulusGroupsSelectionInfoList { get; private set; }

    /// <summary>
    /// Holds every cell across all groups in cue order; a cell's position here is its index in the
    /// lists written to the mediator.
    /// </summary>
    public List<CellSelectionInfo> StimulusCellSelectionInfoList { get; private set; }

    public TinnitusSelectionManager(
      IFittingInstrument fi,
      List<int> columnsPerGroup,
      List<string> gogHeaders,
      List<int> groupsPerGOG,
      ITinnitusCuesMediator tinnitusCuesMediator)
      : base(columnsPerGroup, gogHeaders, groupsPerGOG)
    {
      _tinnitusCuesMediator = tinnitusCuesMediator;
      _tinnitusCuesMediator.SelectedIndexesChanged += TinnitusCuesMediator_SelectedIndexesChanged;

      int currentPresetIndex = fi.CurrentPresetIndex;
      StimulusGroupsSelectionInfoList = new List<CellGroupSelectionInfo>();
      StimulusCellSelectionInfoList = new List<CellSelectionInfo>();

      // Cues are consumed in order across groups and reading stops at the last cue; with three
      // groups of 4 columns, cues 0 to 11 are read.
      IReadOnlyList<IProductChannel>? tinnitusCues = fi.VirtualHearingAid?.ChannelConfiguration.TinnitusProductChannels;

      // A missing VirtualHearingAid or channel list gives zero cues, so every group is still
      // created, just with no cells.
      int tinnitusCueCount = tinnitusCues?.Count ?? 0;
      int tinnitusCueIndex = 0;

      for (int GroupIndex = 0; GroupIndex < ColumnsPerGroup.Count; GroupIndex++) 
      {
        List<int> groupCenterFrequencies = new List<int>();
        List<double> groupLowFrequencies = new List<double>();
        List<double> groupHighFrequencies = new List<double>();
        // Stops at the last cue even mid-group; with column counts 4, 4, 4 and 10 cues, the groups
        // get 4, 4 and 2 cells.
        for (int ColumnIndexInGroup = 0; ColumnIndexInGroup < ColumnsPerGroup[GroupIndex] && tinnitusCueIndex < tinnitusCueCount; ColumnIndexInGroup++)
        {
          groupCenterFrequencies.Add(tinnitusCues[tinnitusCueIndex].DisplayCenterFrequency);
          groupLowFrequencies.Add(tinnitusCues[tinnitusCueIndex].LowFrequency);
          groupHighFrequencies.Add(tinnitusCues[tinnitusCueIndex].HighFrequency);
          tinnitusCueIndex++;
        }

        var stimulusGroupSelectionInfo = new CellGroupSelectionInfo(groupCenterFrequencies, groupLowFrequencies, groupHighFrequencies);
        StimulusGroupsSelectionInfoList.Add(stimulusGroupSelectionInfo);
        StimulusCellSelectionInfoList.AddRange(stimulusGroupSelectionInfo.CellSelectionInfos);
        stimulusGroupSelectionInfo.SelectedChanged += OnSelectedChanged;
      }

      // Runs only after all groups exist, so the base class sees the complete group list.
      OrganizeGroups();
    }

    /// <summary>
    /// Selects every cell in the group at selectedGroupIndex and clears all others; an index that
    /// matches no group clears every cell.
    /// </summary>
    internal void SelectAllCellsInOneGroup(int selectedGroupIndex)
    {
      for (int indexOfSelectableGroup = 0; indexOfSelectableGroup < AllGroupSelectionInfos.Count; indexOfSelectableGroup++)
      {
        var shouldSelect = indexOfSelectableGroup == selectedGroupIndex;
        AllGroupSelectionInfos[indexOfSelectableGroup].ChannelSelectionInfos.ForEach(band =>
        {
          band.CellSelectionInfos.ForEach(child => child.Selected = shouldSelect);
        });
      }
    }

    private void TinnitusCuesMediator_SelectedIndexesChanged(object? sender, TinnitusSelectionChangedEventArgs e)
    {
      // Table-sourced events are the echo of UpdateMediator, so handling them would wipe the
      // selection the table just published.
      if (e.Source == TinnitusSelectionChangedSource.Table)
      {
        return;
      }

      DeselectAllCells();
    }

    public override Dictionary<object, List<CellSelectionInfo>> GetIdentifierCellSelectionInfosMap()
    {
      return new Dictionary<object, List<CellSelectionInfo>>()
      {
        { string.Empty, StimulusCellSelectionInfoList },
      };
    }

    public override List<CellSelectionInfo> GetCellSelectionInfosByIdentifier(object? infoListIdentifier = null)
    {
      return StimulusCellSelectionInfoList;
    }

    public override List<CellSelectionInfo> GetCellSelectionInfosByCell(CellSelectionInfo cell)
    {
      // A cell outside this table gets an empty list rather than the stimulus cells.
      if (!StimulusCellSelectionInfoList.Contains(cell))
      {
        return new List<CellSelectionInfo>();
      }

      return StimulusCellSelectionInfoList;
    }

    public override IEnumerable<List<CellGroupSelectionInfo>> GetAllCellGroupSelectionInfos(bool toggleAll = false)
    {
      return new List<List<CellGroupSelectionInfo>>()
      {
        StimulusGroupsSelectionInfoList,
      };
    }

    public override void UpdateMediator()
    {
      // The index lists are written before the events fire, so handlers read the new state.
      UpdateTinnitusCuesMediator();
      _tinnitusCuesMediator.FireHoveredIndexesChanged();
      _tinnitusCuesMediator.FireSelectedIndexesChanged(TinnitusSelectionChangedSource.Table);
    }

    public void Dispose()
    {
      _tinnitusCuesMediator.SelectedIndexesChanged -= TinnitusCuesMediator_SelectedIndexesChanged;
    }

    private void UpdateTinnitusCuesMediator()
    {
      List<CellSelectionInfo> allCellSelectionInfos = GetCellSelectionInfosByIdentifier();
      List<bool> newSelections = new List<bool>();
      List<bool> newHoverSelections = new List<bool>();
      foreach (CellSelectionInfo cellSelectionInfo in allCellSelectionInfos)
      {
        // Only hard selection counts as selected; hover is reported separately.
        if (cellSelectionInfo.IsHardSelected())
        {
          newSelections.Add(true);
        }
        else
        {
          newSelections.Add(false);
        }

        // A hovered cell that is also hard-selected reports false here, so the two lists do not
        // both flag it.
        if (cellSelectionInfo.IsHoverSelectedOnly())
        {
          newHoverSelections.Add(true);
        }
        else
        {
          newHoverSelections.Add(false);
        }
      }

      _tinnitusCuesMediator.SelectedIndexes = newSelections;
      _tinnitusCuesMediator.HoveredIndexes = newHoverSelections;
    }

    /// <summary>
    /// Optional support for ViewController to notify of successful keyboard input will
    /// rotate/wrap around the adjustment (row).
    /// </summary>
    public bool TrySelectNextAdjustmentOnKeyboardInput(bool rightward)
    {
      // The using block disposes the context on both return paths, including the early false.
      using (AcquireSuppressSelectionChangedContext())
      {
        var allBands = AllChannelSelectionInfos;
        var currentSelection = allBands.Where(x => x.IsHardSelected());
        var adjustmentSelected = currentSelection.Any();
        if (adjustmentSelected)
        {
          // Moving right starts from the highest selected band and moving left from the lowest;
          // with bands 2 and 3 selected, right gives 4 and left gives 1.
          int selectedIndex = rightward ? currentSelection.Max(x => x.Index) : currentSelection.Min(x => x.Index);
          selectedIndex += +(rightward ? 1 : -1);
          // Clamps instead of wrapping: with six bands, right from band 5 stays at 5 and left from
          // band 0 stays at 0.
          selectedIndex = Math.Max(0, selectedIndex);
          selectedIndex = Math.Min(allBands.Count - 1, selectedIndex);

          // Leaves exactly one band hard-selected, even if several were selected before.
          foreach (var band in allBands)
          {
            if (band.Index == selectedIndex)
            {
              // As the scaffolding matures this will be configurable for independent left + right bands.
              band.CellSelectionInfos.ForEach(child => child.Selected = true);
            }
            else
            {
              band.CellSelectionInfos.ForEach(child => child.Selected = false);
            };
          }

          return true;
        }
        else
        {
          // With no hard-selected band, nothing changes and the caller is told the input was not
          // consumed.
          return false;
        }
      }
    }
  }
}
