/*
 * Exception thrown by AgentBase when the patch step fails or the upgraded document breaks its
 * schemas, with those schema errors kept in SchemaExceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Schema;

namespace Zenrovio.SWT.Upgrader
{
#pragma warning disable S3717 // Track use of "NotImplementedException"
    [Serializable]
    public class UpgradeFailedException : Exception
    {
        public List<XmlSchemaException> SchemaExceptions { get; } = new List<XmlSchemaException>();

        public UpgradeFailedException() => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));
        /// <summary>
        /// Wraps the message itself as a schema error, as for the failed patch.
        /// </summary>
        public UpgradeFailedException(string message) : base(message) => SchemaExceptions.Add(new XmlSchemaException(message));
        /// <summary>
        /// Used with the results of Validate; the errors are copied, and an empty list leaves
        /// SchemaExceptions empty.
        /// </summary>
        public UpgradeFailedException(string message, IList<XmlSchemaException> schemaException) : base(message) => SchemaExceptions.AddRange(schemaException);
        /// <summary>
        /// The inner exception is kept only as InnerException, and the list gets the placeholder.
        /// </summary>
        public UpgradeFailedException(string message, Exception innerException) : base(message, innerException) => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));
        protected UpgradeFailedException(SerializationInfo info, StreamingContext context) : base(info, context) => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));
    }
#pragma warning restore S3717 // Track use of "NotImplementedException"
}
