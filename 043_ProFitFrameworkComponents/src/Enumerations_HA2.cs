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

        // 042 Commands/Directors: names the commands and directors use (None is Undefined; the rest take the next free bits)
        None = Undefined,
        GeneralNavigationCommands = 0x2000,
        NavigateAway = 0x4000,
        FittingAction = 0x8000,
        AllwaysEnabled = 0x10000,
        Window = 0x20000,
        ShowMenu = 0x40000,
        NeedsAudiogram = 0x80000,
        LiveFitting = 0x100000,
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
        RetrievedDraft_OriginallyConnected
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
        // 111 (and 042, 052, 065, 096): the name those callers give a fitting of both sides.
        BothSides = Binaural,

        // 065: the names the fitting logic gives these sides
        Both = Binaural,
        Bilateral = Binaural,
        BILATERAL = Binaural,
        FittingSideCombo = Binaural,
        LEFT = Left,
        LeftOnly = Left,
        LeftSide = Left,
        RIGHT = Right,
        RightOnly = Right,
        RightSide = Right,
        Neither = None,
        NoSides = None,
        Unknown = Undefined,
        Unspecified = Undefined,

        // 065 (Managers): the real-time manager's name for both sides (its resume side)
        Monaural = Binaural,

        // 052: members the MVC controllers and models name (no side loaded is None; none selected next after the highest)
        NotSet = Undefined,
        NoneLoaded = None,
        NoneSelected = 6,

        // 042 Commands/Directors: names the commands and directors use (halves are the sides; FittingSelf takes the next number)
        FittingSelf = 6,
        LeftHalf = Left,
        RightHalf = Right,
        LeftAndRight = Binaural,
    }
}
