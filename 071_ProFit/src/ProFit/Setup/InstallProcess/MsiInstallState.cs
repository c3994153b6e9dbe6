namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// A product's state as MsiQueryProductState gives it: Unknown when Windows Installer does not know
    /// the product, Default when it is installed. The numbers are Windows Installer's INSTALLSTATE
    /// values, given by no file of the project (README, Guesses).
    /// </summary>
    public enum MsiInstallState
    {
        Unknown = -1,
        Default = 5
    }
}
