/*
 * Carries the side, preset index, analyzer cell and two preset flags for one preset environment
 * entry. These auto-properties raise no change notifications, so bound views see only the values
 * present when they bind.
 */
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.AcousticAnalyzer;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class PresetEnvironmentViewModel : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel
    {
        public FittingSide CurrentSide { get; set; }
        public string PresetIndex { get; set; }
        public AcousticAnalyzerCellViewModel CellViewModel { get; set; }
        public bool IsAutoStreamingPreset { get; set; }
        public bool IsCustomPreset { get; set; }
    }
}
