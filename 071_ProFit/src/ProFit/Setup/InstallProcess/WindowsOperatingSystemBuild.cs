namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Windows build numbers (Environment.OSVersion.Version.Build). 10240 is the first Windows 10 build,
    /// a number no file of the project gives (README, Guesses).
    /// </summary>
    public enum WindowsOperatingSystemBuild
    {
        Windows10 = 10240
    }
}
