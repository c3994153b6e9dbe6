using System;
using ProFit.Framework.Components;

namespace ProFit.Application.CounselingTools.HearingLossSimulatorReport
{
    //An interface for view models that supply the text shown on the hearing loss simulator report.
    public interface IHLSReportVM
    {
        /// <summary>
        /// Left and right text are separate so each ear column of the report can show its own
        /// wording.
        /// </summary>
        string ArticulationIndexTextRight { get; }
        string ArticulationIndexTextLeft { get; }
        /// <summary>
        /// Lets the report know which ear or ears are being fitted.
        /// </summary>
        FittingSide CurrentSide { get; }
        string AudiogramTextLeft { get; }
        string AudiogramTextRight { get; }
        Boolean NormalAudiogramChecked { get; }
    }
}
