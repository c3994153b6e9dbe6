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

        // 024: the audiogram report under the print requests' name
        Audiogram = AudiogramReport,
    }
}
