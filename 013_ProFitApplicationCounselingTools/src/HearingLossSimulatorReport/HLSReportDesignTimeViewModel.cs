/*
 * Returns constant sample values for every member of the report view-model interface: both
 * articulation-index texts, both ear audiogram labels, a binaural side and an unchecked
 * normal-audiogram flag, needing no fitting data or state.
 */
using System;
using ProFit.Framework.Components;

namespace ProFit.Application.CounselingTools.HearingLossSimulatorReport
{
    public class HLSReportDesignTimeViewModel : IHLSReportVM
    {
        public string ArticulationIndexTextRight
        {
            get { return "Articulation Index + 20%"; }
        }

        public string ArticulationIndexTextLeft
        {
            get { return "Articulation Index + 20%"; }
        }

        public FittingSide CurrentSide
        {
            get { return FittingSide.Binaural; }
        }

        public string AudiogramTextLeft
        {
            get { return "Left Ear: Patient Audiogram"; }
        }

        public string AudiogramTextRight
        {
            get { return "Right Ear: Patient Audiogram"; }
        }

        public Boolean NormalAudiogramChecked
        {
            get { return false; }
        }
    }
}
