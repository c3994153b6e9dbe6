/*
 * Ambiguous-component error for a lookup of component type T, recording which candidate types
 * matched. The candidates are serialized under the "CandidateTypes" key and restored by the
 * protected constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security;

namespace PRINOZO.Common.ComponentFramework
{
    [Serializable]
    public class AmbiguousComponentException<T> : AmbiguousComponentException
    {
        private readonly IEnumerable<Type> _candidateTypes;

        public AmbiguousComponentException(IEnumerable<Type> candidateTypes)
        {
            _candidateTypes = candidateTypes;
        }

        public override string Message
        {
            get
            {
                // Formats with the invariant culture so the text does not change by locale, and
                // joins the candidates with ", " inside parentheses.
                return string.Format(CultureInfo.InvariantCulture, "Ambiguous candidates found when looking for component of type '{0}': ({1})",
                                     typeof(T), string.Join(", ", _candidateTypes));
            }
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Uses the same key the deserializing constructor reads.
            info.AddValue("CandidateTypes", _candidateTypes);
        }
        
        protected AmbiguousComponentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _candidateTypes = (IEnumerable<Type>)info.GetValue("CandidateTypes", typeof(IEnumerable<Type>));
        }
    }
}
