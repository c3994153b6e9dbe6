namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Names the items of a list value offered to the data providers by their index.
    /// </summary>
    public sealed class NameProviderIndex
    {
    }
}
