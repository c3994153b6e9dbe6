using System;
using System.Reflection;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Flags enum; composite members are unions of single bits, e.g. Navigation = 1 | 2 = 3.
    /// </summary>
    [Flags]
    public enum UIActionCategory
    {
        Undefined = 0,
        NavigationInternal = 1 << 0,
        NavigationExternal = 1 << 1,
        Navigation = NavigationInternal | NavigationExternal,
        Close = 1 << 2,
        Save = 1 << 3,
        Print = 1 << 4,
        MenuFile = 1 << 5,
        MenuEdit = 1 << 6,
        MenuPreferences = 1 << 7,
        MenuTools = 1 << 8,
        MenuDisplay = 1 << 9,
        MenuHelp = 1 << 10,
        /// <summary>
        /// Close is a member of Menu as well as its own bit.
        /// </summary>
        Menu = Close | MenuFile | MenuEdit | MenuPreferences | MenuTools | MenuDisplay | MenuHelp,
        ModifyFittingAudiogram = 1 << 11,
        ModifyFittingFormula = 1 << 12,
        ModifyFitting = ModifyFittingAudiogram | ModifyFittingFormula,
        All = Navigation | Close | Save | Print | Menu | ModifyFitting,
        /// <summary>
        /// All without external navigation and help, so Close stays included.
        /// </summary>
        AllInternal = All & ~(NavigationExternal | MenuHelp),
        AllInternalExcludingClose = AllInternal & ~Close,

        // 042 Commands/Directors: names the commands and directors use (None is Undefined); the categories a command
        // tests and a block takes are the declared ones their names give: in-app navigation, going outside (help,
        // cables), the display menu's windows, the menu, the audiogram and the formula
        None = Undefined,
        GeneralNavigationCommands = NavigationInternal,
        NavigateAway = NavigationExternal,
        FittingAction = 0x8000,
        AllwaysEnabled = 0x10000,
        Window = MenuDisplay,
        ShowMenu = Menu,
        NeedsAudiogram = ModifyFittingAudiogram,
        LiveFitting = NavigationInternal,

        // 078 (the start): closing the application is the declared Close; the start's programmer-mode block
        CloseApplication = Close,
        ProgrammerMode = 0x200000,

        // 096 wireless configuration, audio streaming and user controls: the blocks of pairing and of the demo modes; the audio
        // streaming demo's blocks navigation
        AccessoryPairing = 0x400000,
        RemoteTeleFitting = Navigation,
        CommonIndicatorControl = 0x1000000,
        // members the application main part (042) uses (the View_*_Menu names are the declared menus); the full UI blocking
        // blocks all (blockClose) or all internal actions but close, the navigation panel and formula box test the declared ones
        BlockNavigation = NavigationInternal,
        CustomFittingFormula = ModifyFittingFormula,
        RemoteProgrammingNoCancelUIAction = AllInternalExcludingClose,
        RemoteProgrammingNonCloseableUIAction = All,
        View_DISPLAY_Menu = MenuDisplay,
        View_EDIT_Menu = MenuEdit,
        View_FILE_Menu = MenuFile,
        View_HELP_Menu = MenuHelp,
        View_PREFERENCES_Menu = MenuPreferences,
        View_TOOLS_Menu = MenuTools,
        // 096 SelfCheck: the patient tools' block while a self check runs
        FittingPatientTools = 0x20000000,
        // 042 StartFittingStateMachine: the session load blocks navigation
        SessionLoadEvents = Navigation,
    }

    public enum FittingSessionType
    {
        None = 0,
        ActiveSimulated,
        ActiveConnected,
        ActiveDraft_OriginallySimulated,
        ActiveDraft_OriginallyConnected,
        RetrievedSimulated,
        RetrievedConnected,
        RetrievedDraft_OriginallySimulated,
        RetrievedDraft_OriginallyConnected,

        // 105 Navigation: no fitting session is None
        NotInAFittingSession = None,
    }

    /// <summary>
    /// Member names are kept as they stand, so names written to or read from text keep matching.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum FittingSide
    {
        Undefined,
        None,
        Right,
        Left,
        Binaural,
        // Drawn like Binaural by the directional animation, which names it.
        MirrorImage,
        // 052: none selected
        NoneSelected = 6,

        // 042 FittingViewsServices: the CROS transmitter's side as the flatten prompt compares it
        CrosTransmitter = 8,

        // members the application main part (042) uses
        Invalid = 9,

        // 096 UpperGraphs, memory environments: a single side shown inside a binaural memory environment
        OneAndOut = 10
    }
}
