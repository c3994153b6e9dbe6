using System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /*
     Denotes a listener that will listen to when a Undo Command Occurs
    */
    public interface IUndoSerializerListener
    {
        /// <summary>
        /// Dispose the returned handle to end undo deserialization. The flag lets handlers tell
        /// undo-driven changes apart.
        /// </summary>
        IDisposable BeginUndoDeserializationTransaction();
        bool IsUndoDeserializeInProgress { get; }
    }
}
