using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable SA1028 // Code should not contain trailing whitespace

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    /// <summary>
    /// Obsolete contract that sends data and returns what the device echoes back.
    /// </summary>
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EchoV1 instead.")]
    public interface ISystemEchoCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Compare the returned bytes with the input to check the link.
        /// </summary>
        Task<byte[]> EchoAsync(IEnumerable<byte> data);
    }
}

#pragma warning restore SA1028 // Code should not contain trailing whitespace
