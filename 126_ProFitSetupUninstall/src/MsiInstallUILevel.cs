namespace ProFit.Setup.Uninstall
{
    /// <summary>
    /// A level 0–5 is OR-ed with the options, for example Basic | ProgressOnly = 0x43.
    /// </summary>
    internal enum MsiInstallUILevel : uint
    {
        // levels 1-5 are displayed to user
        NoChange = 0,
        Default = 1,
        None = 2,
        Basic = 3,
        Reduced = 4,
        Full = 5,
        // options that can be combined with above levels 
        EndDialog = 0x0080,
        ProgressOnly = 0x0040,
        HideCancel = 0x0020,
        SourceResOnly = 0x0100
    }
}
