/*
 * Opens an undo-deserialization transaction on every registered listener and returns one handle
 * whose disposal closes them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.UndoSerializer.Implementation
{
    /// <summary>
    /// Default implementation for undo serialization service.
    /// </summary>
    public class UndoSerializerService : IUndoSerializerService
    {
#pragma warning disable 649 // 649 - The compiler is not able to see that objects are injected.        
        /// <summary>
        /// Because the dependency is optional, this field can be null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IEnumerable<IUndoSerializerListener> _undoSerializerListeners;
#pragma warning restore 649

        /// <inheritdoc />
        public IDisposable BeginUndoDeserializationTransaction()
        {
            // Listener transactions start right away, in listener order. ToArray captures them, so
            // the closure later disposes these same instances.
            var internalTransactions = _undoSerializerListeners?
                .Select(x => x.BeginUndoDeserializationTransaction())
                .ToArray();

            return new DisposableTransaction(() =>
            {
                // With no listeners, disposing does nothing. Null transactions returned by a
                // listener are skipped.
                if (internalTransactions != null)
                {
                    foreach (var internalTransaction in internalTransactions)
                        internalTransaction?.Dispose();
                }
            });
        }
    }
}
