namespace ProFit.Setup
{
    /// <summary>
    /// The installer's shared constants (the install loop's polling waits).
    /// </summary>
    public static class Constants
    {
        public const int FiveHundredMillisecond = 500;
    }
}
