/*
 * A fitting message that also carries the name of a newly selected memory, serialized together
 * with the error fields it inherits.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming.Serialization
{
    /// <summary>
    /// OptIn means only NewMemoryName and the inherited ErrorType and ErrorMessage go into the
    /// JSON; MessageType stays out.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [SupportsFittingMessageType(ParentType.Child, MessageSide.Incoming, FittingEventType.SelectedMemoryNameChanged)]
    public class MessageWithNewMemoryName : FittingMessageBase, Interfaces.IMessageWithNewMemoryName
    {
        [JsonProperty]
        public string NewMemoryName { get; set; }

        public MessageWithNewMemoryName()
        {
        }

        internal MessageWithNewMemoryName(IMessageType messageType, string newMemoryName, FittingErrorType errorType = FittingErrorType.None,
                                         string errorMessage = null)
            : base(messageType, errorType, errorMessage)
        {
            NewMemoryName = newMemoryName;
        }
    }
}
