using System;
using ProFit.Framework.Components;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// One instance describes the session start and another the end, told apart by IsStartData,
    /// which is fixed at construction.
    /// </summary>
    public class FittingData
    {
        public FittingData(bool isStartData)
        {
            IsStartData = isStartData;
            RightHearingAidData = new HearingAidData();
            LeftHearingAidData = new HearingAidData();
            PediatricGroup = string.Empty;
            FittingInstrumentSource = string.Empty;
            SessionProgrammer = string.Empty;
            SessionProgrammerInEnglish = string.Empty;
            // Guid.Empty until a session ID is assigned.
            ID = Guid.Empty;
            ProgrammerFirmware = string.Empty;
        }

        /// <summary>
        /// bool for if this is the start or the end of the fitting
        /// </summary>
        public bool IsStartData { get; }

        /// <summary>
        /// the type of the fitting Session
        /// </summary>
        public FittingSessionType FittingSessionType { get; set; }

        /// <summary>
        /// an instance of the HearingAidData class  for the right side HA
        /// </summary>
        public HearingAidData? RightHearingAidData { get; set; }

        /// <summary>
        /// an instance of the HearingAidData class  for the left side HA
        /// </summary>
        public HearingAidData? LeftHearingAidData { get; set; }

        /// <summary>
        /// the type of pediatric group for this fitting, if applicable
        /// </summary>
        public string? PediatricGroup { get; set; }

        /// <summary>
        /// the source used to open the session
        /// </summary>
        public string? FittingInstrumentSource { get; set; }

        /// <summary>
        /// the type of the Programmer used for this session
        /// </summary>
        public string? SessionProgrammer { get; set; }

        /// <summary>
        /// the type of the programmer used for this session in english.  This is here for non translated versions of the DLL
        /// </summary>
        public string? SessionProgrammerInEnglish { get; set; }

        /// <summary>
        /// the uniqe ID for this session
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// the current Programmer firmware
        /// </summary>
        public string? ProgrammerFirmware { get; set; }

        /// <summary>
        /// the notes entered by the dispenser at the end of the fitting 
        /// </summary>
        public string? SessionNotes { get; set; }
    }

    public class FittingFormulaConflictData
    {
        public FittingFormulaConflictData()
        {
            LeftBefore = string.Empty;
            RightBefore = string.Empty;
            LeftAfter = string.Empty;
            RightAfter = string.Empty;
            // Resolution is assumed to be manual unless a caller clears the flag.
            ResolutionWasManual = true;
        }

        /// <summary>
        /// the left side fitting formula before resolution
        /// </summary>
        public string LeftBefore { get; set; }

        /// <summary>
        /// the right side fitting formula before resolution
        /// </summary>
        public string RightBefore { get; set; }

        /// <summary>
        /// the left side fitting formula after resolution
        /// </summary>
        public string LeftAfter { get; set; }

        /// <summary>
        /// the right side fitting formula after resolution
        /// </summary>
        public string RightAfter { get; set; }

        /// <summary>
        /// the flag representing if this fitting formula resolution was manual or not
        /// </summary>
        public bool ResolutionWasManual { get; set; }
    }
}
