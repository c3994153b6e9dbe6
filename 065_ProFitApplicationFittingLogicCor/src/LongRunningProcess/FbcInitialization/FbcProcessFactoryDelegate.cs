namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    /// <summary>
    /// Creates a single-ear TalnoMex process for the given instrument.
    /// </summary>
    public delegate IMonauralFbcInitialization FbcProcessFactoryDelegate(IFittingInstrument instrument);
}
