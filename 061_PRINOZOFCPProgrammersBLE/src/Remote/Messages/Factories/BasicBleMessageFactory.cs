/*
 * Creates a BleMessageBase with no data beyond its message type and optional error, giving code
 * outside this assembly a route to the internal constructor.
 */
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories
{
    public class BasicBleMessageFactory : IBasicBleMessageFactory
    {
        public IMessageBase CreateBleMessageThatHasNoCustomData(IMessageType messageType, ErrorType errorType = ErrorType.None, string errorMessage = null)
        {
            return new BleMessageBase(messageType, errorType, errorMessage);
        }
    }
}
