namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Piccolo protocol versions; the value is the capability bit that marks the version as supported.
    /// </summary>
    public enum PiccoloVersions
    {
        Version3 = 3
    }
}
