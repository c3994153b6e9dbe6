namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Interface which exposes a high speed property.  Indicates a connection can support (or has enabled) high speeds for Zenrovio Serial Interface (SSI)
    /// </summary>
    public interface IIsHighSpeed
    {
       /// <summary>
       /// True when high speed is supported or has been turned on.
       /// </summary>
       bool IsHighSpeed { get; }
    }
}
