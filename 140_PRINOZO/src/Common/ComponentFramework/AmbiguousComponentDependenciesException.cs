/*
 * Reports that one dependency type matched more than one candidate type, keeping both the
 * requested type and the candidates so the message can list them. The message is rebuilt on each
 * read of Message, and both values are written to and restored from serialization info under fixed
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security;
using System.Text;

namespace PRINOZO.Common.ComponentFramework
{
    [Serializable]
    public class AmbiguousComponentDependenciesException : Exception
    {
        public readonly Type DependencyType;

        /// <summary>
        /// Holds the caller's reference as given; it is enumerated again on every read of Message
        /// and on serialization.
        /// </summary>
        private readonly IEnumerable<Type> _candidateTypes;

        public AmbiguousComponentDependenciesException(Type dependencyType, IEnumerable<Type> candidateTypes)
        {
            _candidateTypes = candidateTypes;
            DependencyType = dependencyType;
        }

        public override string Message
        {
            get
            {
                var messageBuilder = new StringBuilder();
                messageBuilder.Append("Ambiguous candidates found when resolving dependency type '");
                messageBuilder.Append(DependencyType);
                messageBuilder.Append("':");
                foreach (var candidateType in _candidateTypes)
                {
                    // Each candidate goes on its own line after a CRLF and an arrow indent; an
                    // empty candidate list leaves only the header line.
                    messageBuilder.Append("\r\n        -->  ");
                    messageBuilder.Append(candidateType);
                }

                messageBuilder.Append("\r\n");

                return messageBuilder.ToString();
            }
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key "CandidateTypes" must match the one read by the protected deserializing
            // constructor below.
            info.AddValue("CandidateTypes", _candidateTypes);
            info.AddValue(nameof(DependencyType), DependencyType);
        }
        
        protected AmbiguousComponentDependenciesException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _candidateTypes = (IEnumerable<Type>)info.GetValue("CandidateTypes", typeof(IEnumerable<Type>));
            DependencyType = (Type)info.GetValue(nameof(DependencyType), typeof(Type));
        }
    }
}
