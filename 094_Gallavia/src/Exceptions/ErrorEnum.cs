namespace Gallavia.Exceptions
{
    /// <summary>
    /// Errors a Gallavia server reports; ExceptionHelper maps each to its protocol code and back.
    /// </summary>
    public enum ErrorEnum
    {
        UnknownException,
        Unauthorized,
        InvalidParamters,
        InvalidCommand,
        ApplicationUnavailable,
        IncompatibleVersion,
        ConnectionUnavailable,
        ServerException,
        ApplicationException,
        Uncalibrated,
        Unequalized,
        SystemBusy,
        InvalidBinauralEqualization,
        ProbeguideAgeRestriction,
        Cancelled,
        NoRefMic,
        Overdrive,
        MaxTMSPL,
        BinauralImbalanceExceedsLimits,
        NoFittingFormula,
        NoThresholds,
        NoTargetsForStimulus,
        NoTargetsForLevel,
        NALNL2MissingThresholdAC,
        NALNL2MissingThresholdBC
    }
}
