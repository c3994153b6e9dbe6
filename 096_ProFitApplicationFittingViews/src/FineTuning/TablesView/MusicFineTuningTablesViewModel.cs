/*
 * The music tables view model differs from the Meco one only by returning true for
 * IsDedicatedMusic. Through the base logic, that selects the Music memory type and sends the view
 * back to the standard tables when the selected memory is not a dedicated music preset.
 * FineTuningCellGroupSelectionInfo builds one cell selection entry per center frequency, each
 * tagged with the group's input level and its two flags.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using PRINOZO.Common.EAModel;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MusicFineTuningTablesViewModel : MecoFineTuningTablesViewModel
    {
        [ImportingConstructor]
        public MusicFineTuningTablesViewModel(IFittingViewModelContext context, IVisualCuesMediatorService visualCuesMediatorService, IMemoryEnvironmentProvider memoryEnvironmentProvider) : base(context, visualCuesMediatorService, memoryEnvironmentProvider) { }

        public override bool IsDedicatedMusic
        {
            get { return true; }
        }
    }

    public class FineTuningCellGroupSelectionInfo : CellGroupSelectionInfo
    {
        public CurveInputLevel CurveInputLevel { get; }
        public bool IsCR1 { get; }
        public bool IsCR2 { get; }

        public FineTuningCellGroupSelectionInfo(CurveInputLevel cil, bool isCR1, bool isCR2, List<int> centerFrequencies, List<double> lowFrequencies, List<double> highFrequencies) 
            : base(centerFrequencies, lowFrequencies, highFrequencies)
        {
            CurveInputLevel = cil;
            IsCR1 = isCR1;
            IsCR2 = isCR2;
            // Called after the three properties are assigned because the override reads them, so
            // every entry built here carries the given level and flags.
            CreateCellSelectionInfos(centerFrequencies, lowFrequencies, highFrequencies);
        }

        protected override void CreateCellSelectionInfos(List<int> centerFrequencies, List<double> lowFrequencies, List<double> highFrequencies)
        {
            // Assigns a new list, replacing any entries that existed before.
            CellSelectionInfos = new List<CellSelectionInfo>();

            // The index pairs each center frequency with the low and high frequency at the same
            // position, so both lists must be at least as long as centerFrequencies or indexing
            // throws.
            int i = 0;
            foreach (var cf in centerFrequencies)
            {
                // The double bounds are truncated toward zero, so 353.6 becomes 353 and 707.1
                // becomes 707. FireSelectedChanged is passed to each entry as its callback.
                CellSelectionInfos.Add(new FineTuningCellSelectionInfo(i, CurveInputLevel, IsCR1, IsCR2, cf, (int)lowFrequencies[i], (int)highFrequencies[i], FireSelectedChanged));
                i++;
            }
        }
    }
}
