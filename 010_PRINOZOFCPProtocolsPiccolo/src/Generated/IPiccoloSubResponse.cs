namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// A response that is decoded as one part of a larger response.
    /// </summary>
    public interface IPiccoloSubResponse
    {
    }
}
