/*
 * Exception that carries the schema errors of a failed LPI upgrade. Every constructor except the
 * list one adds exactly one entry to SchemaExceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Schema;

namespace Zenrovio.CYNORIA.Upgrader.LPI
{
    /// <summary>
    /// Same shape as the exception in Zenrovio.CYNORIA.Upgrader. The two are distinct types, so catching
    /// one does not catch the other.
    /// </summary>
    [Serializable]
    public class UpgradeFailedException : Exception
    {
        public List<XmlSchemaException> SchemaExceptions { get; } = new List<XmlSchemaException>();

        public UpgradeFailedException() => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));

        public UpgradeFailedException(string message) : base(message) => SchemaExceptions.Add(new XmlSchemaException(message));

        /// <summary>
        /// Copies the given entries in; an empty list leaves SchemaExceptions empty, and a null
        /// list makes AddRange throw.
        /// </summary>
        public UpgradeFailedException(string message, IList<XmlSchemaException> schemaException) : base(message) => SchemaExceptions.AddRange(schemaException);

        public UpgradeFailedException(string message, Exception innerException) : base(message, innerException) => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));

        /// <summary>
        /// Schema errors are not restored on deserialisation; the list gets a single placeholder
        /// entry instead.
        /// </summary>
        protected UpgradeFailedException(SerializationInfo info, StreamingContext context) : base(info, context) => SchemaExceptions.Add(new XmlSchemaException("Unspecified Upgrade failure"));
    }
}
