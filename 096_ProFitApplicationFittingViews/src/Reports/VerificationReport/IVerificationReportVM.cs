/*
 * Combines the parts of the verification report: device information, audiogram, fitting graph and
 * captures view models, plus legend items, adaptive features, and text for the memory environment
 * and settings. Every member is read-only.
 */
using System.Collections.ObjectModel;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.RealTime;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public interface IVerificationReportVM
    {
        IVerificationReportDeviceInformationVM DeviceInfo { get; }
        IVerificationReportAudiogramVM AudiogramInfo { get; }
        FittingGraphViewModel GraphVM { get; }
        IReportCapturesViewModel CapturesVM { get; }
        ObservableCollection<VerificationReportLegendItem> LegendItems { get; }
        ObservableCollection<AdaptiveFeature> AdaptiveFeatures { get; }
        string MemoryEnvironmentString { get; }
        string MemorySettingsString { get; }

        bool HasCaptures { get; }
    }
}
