namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Process-wide choices about where the programmer drivers run.
    /// </summary>
    public static class ProgrammerHostSettings
    {
        /// <summary>
        /// When set, the 32-bit programmer drivers are reached through the separate proxy host
        /// process instead of being loaded into this one.
        /// </summary>
        public static bool Host32BitDependenciesInSeparateProcess { get; set; }
    }
}
