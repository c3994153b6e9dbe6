using PRINOZO.FCP.Programmers.RemoteProgramming;
using static System.FormattableString;

namespace ProFit.RemoteProgramming.Serialization
{
    /// <summary>
    /// Attribute to alert the user that the
    /// given IMessageType can accept the given
    /// parentType/childType pair.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class SupportsFittingMessageTypeAttribute : SupportsMessageTypeAttribute
    {
        /// <summary>
        /// Stores the child type by its enum member name, formatted invariantly, so the stored text
        /// does not depend on the current culture.
        /// </summary>
        public SupportsFittingMessageTypeAttribute(ParentType parentType, MessageSide side, FittingEventType childType)
            : base(parentType, side, Invariant($"{childType}"))
        {
        }

        /// <summary>
        /// Same as the fitting overload, for patient events; both overloads produce a plain member
        /// name, so the two enums share one text namespace.
        /// </summary>
        public SupportsFittingMessageTypeAttribute(ParentType parentType, MessageSide side, PatientEventType childType)
            : base(parentType, side, Invariant($"{childType}"))
        {
        }
    }
}
