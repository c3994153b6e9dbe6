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

        // 096 Reports: the print dialog's spellings of the kinds above; the device guide and hearing-loss summary no file numbers
        Order = OrderReport,
        FittingOffice = FittingReport,
        DataLog = DataLogReport,
        Datalogs = DataLogReport,
        Verification = VerificationReport,
        HearingLossSimulation = HearingLossSimulatorReport,
        LifestyleAssessment = LifestyleReport,
        Audiogram = AudiogramReport,
        DeviceGuide = 8,
        HearingLossSummary = 9,
        DeviceGuides = DeviceGuide,

        // members the application main part (042) uses
        Fitting = 10,
        HLS = 11
    }
}
