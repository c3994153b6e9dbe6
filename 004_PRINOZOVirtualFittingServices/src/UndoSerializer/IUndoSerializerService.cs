using System;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.UndoSerializer
{
    /// <summary>
    /// Tells the undo serializer listeners of a hearing aid that an undo step is being deserialized.
    /// </summary>
    public interface IUndoSerializerService : IVirtualFittingService
    {
        /// <summary>
        /// Begins an undo deserialization; disposing the result ends it.
        /// </summary>
        IDisposable BeginUndoDeserializationTransaction();
    }
}
