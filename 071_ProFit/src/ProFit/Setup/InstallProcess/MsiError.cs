namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Windows Installer's results that the install steps tell apart: 0 is success, 3010 success with a
    /// reboot required (as ExeInstall reads an installer's exit code).
    /// </summary>
    public enum MsiError : uint
    {
        Success = 0,
        SuccessRebootRequired = 3010
    }
}
