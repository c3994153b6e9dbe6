/*
 * Non-generic base for ambiguous-component errors, so they can be caught without naming the
 * component type; it adds no data.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.Common.ComponentFramework
{
    [Serializable]
    public class AmbiguousComponentException : Exception
    {
        public AmbiguousComponentException()
        {
        }
        
        protected AmbiguousComponentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
