/*
 * Attribute that declares, possibly several times on one class or struct, which BLE request,
 * response or event message types it handles in remote programming; each becomes the base
 * attribute's parent type, side and string child type.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
    /// <summary>
    /// Used to specify the supported types of request message for a remote programming process.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class SupportsBleMessageTypeAttribute : SupportsMessageTypeAttribute
    {
        /// <summary>
        /// Both constructors turn the enum value into its member name text with invariant
        /// formatting.
        /// </summary>
        public SupportsBleMessageTypeAttribute(ParentType parentType, MessageSide side, BleRequestOrResponse childType)
            : base(parentType, side, FormattableString.Invariant($"{childType}"))
        {
        }

        public SupportsBleMessageTypeAttribute(ParentType parentType, MessageSide side, BleEvent childType)
            : base(parentType, side, FormattableString.Invariant($"{childType}"))
        {
        }
    }
}
