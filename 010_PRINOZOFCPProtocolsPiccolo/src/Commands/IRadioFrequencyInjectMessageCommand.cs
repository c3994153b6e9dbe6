using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// RF inject message command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.InjectMessageV1 instead.")]
    public interface IRadioFrequencyInjectMessageCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Injects a message.
        /// </summary>
        /// <param name="isFromRadio">False to generate a local event (serialized and wired interface).</param>
        /// <param name="messageCode">The 8-bit message code to inject.</param>
        /// <param name="messagePayload">The message payload.</param>
        /// <returns>Task.</returns>
        Task InjectMessageAsync(bool isFromRadio, int messageCode, IReadOnlyList<byte> messagePayload);
    }
}
