/*
 * Thrown by AgentBase when patching fails or validation reports errors, with those errors held in
 * SchemaExceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Schema;

namespace Zenrovio.CYNORIA.Upgrader
{
    [Serializable]
    public class UpgradeFailedException : Exception
    {
        public List<XmlSchemaException> SchemaExceptions { get; } = new List<XmlSchemaException>();

        public UpgradeFailedException() => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));

        /// <summary>
        /// The message becomes the single schema error, so callers that read only SchemaExceptions
        /// still see it.
        /// </summary>
        public UpgradeFailedException(string message) : base(message) => SchemaExceptions.Add(new XmlSchemaException(message));

        public UpgradeFailedException(string message, IList<XmlSchemaException> schemaException) : base(message) => SchemaExceptions.AddRange(schemaException);

        /// <summary>
        /// The inner exception's details are not copied into SchemaExceptions; only a placeholder
        /// entry is added.
        /// </summary>
        public UpgradeFailedException(string message, Exception innerException) : base(message, innerException) => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));

        protected UpgradeFailedException(SerializationInfo info, StreamingContext context) : base(info, context) => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));
    }
}
