namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Report kinds that the application can produce.
    /// </summary>
    public enum Report
    {
        OrderReport,
        FittingReport,
        DataLogReport,
        VerificationReport,
        HearingLossSimulatorReport,
        LifestyleReport,
        PatientAdjustmentReport,
        AudiogramReport,

        // 096 Reports: the print dialog's spellings of the kinds above (its preview converter's hearing-loss summary is the
        // dialog's hearing-loss simulation report), and the device guide
        Order = OrderReport,
        FittingOffice = FittingReport,
        DataLog = DataLogReport,
        Datalogs = DataLogReport,
        Verification = VerificationReport,
        HearingLossSimulation = HearingLossSimulatorReport,
        LifestyleAssessment = LifestyleReport,
        Audiogram = AudiogramReport,
        DeviceGuide = 8,
        HearingLossSummary = HearingLossSimulation,
        DeviceGuides = DeviceGuide,

        // members the application main part (042) uses; its print manager's HLS is the dialog's hearing-loss report
        Fitting = 10,
        HLS = HearingLossSimulation
    }
}
