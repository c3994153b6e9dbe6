/*
 * Contract for one selectable position of an adjustment in the feature tree.
 */
namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public interface IPositionViewModel
    {
        string Name { get; }
        bool IsEnabled { get; }
        bool IsSelected { get; set; }
        bool IsAdjustmentEnabled { get; }
    }
}
