namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation;


/// <summary>
/// The values follow the order of the initialization steps and are reported through progress
/// events.
/// </summary>
public enum FBCInitProgressID
{
    InitializingAid = 0,              // <- Initializing Aid
    PerformingFBCInitialization = 1,  // <- FBC Initialization
    ReadingFBCInitResults = 2,        // <- Reading FBC Initialization Results
    GeneratingFBCInitFilter = 3,      // <- Generating FBC Init Filter
    SavingFBCInitFilter = 4,          // <- Saving FBC Init Filter

    // 065: the feedback-canceller initialization's progress steps in their order (testing, determining, loading, storing the gain), then the unsuccessful music test
    CompensatingATC = PerformingFBCInitialization,
    DeterminingGain = ReadingFBCInitResults,
    LoadingGain = GeneratingFBCInitFilter,
    StoringGain = SavingFBCInitFilter,
    UnsuccessfulAutoMusicTest = 5,
}
