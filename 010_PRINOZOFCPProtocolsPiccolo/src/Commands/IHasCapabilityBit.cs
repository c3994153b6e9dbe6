namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for a class that has a capability bit index.
    /// </summary>
    public interface IHasCapabilityBit
    {
        /// <summary>
        /// Gets the capability bit bit index where the support information is located.
        /// </summary>
        int CapabilityBitIndex { get; }
    }
}
