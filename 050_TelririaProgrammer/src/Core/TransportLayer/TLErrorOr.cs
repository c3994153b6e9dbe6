/*
 * Holds either a TransportLayerError or a value of T. Ok is true whenever no error was stored,
 * including when the error constructor was passed null; Value then returns default(T).
 */
using System.Collections.Generic;

namespace Telriria.Programmer.Core.TransportLayer
{
    internal struct TLErrorOr<T> where T : struct
    {
        TransportLayerError? _error;
        T? _value;

        internal TLErrorOr(TransportLayerError? error)
        {
            _error = error;
            _value = null;
        }

        internal TLErrorOr(T value)
        {
            _value = value;
            _error = null;
        }

        public bool Ok()
        {
            return _error == null;
        }

        public TransportLayerError Error()
        {
            // Reading .Value on an empty nullable throws InvalidOperationException, so this must
            // only be called after Ok returns false.
            return _error.Value;
        }

        public T Value()
        {
            return _value.GetValueOrDefault();
        }
    }
}
