using System;
using System.Runtime.Serialization;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
	/// <summary>
	/// Exception when the saved parameters behind a multi-tone parameter value provider are found to be corrupt
	/// </summary>
	public class CorruptMultiToneSerializationException : Exception
	{
		/// <summary>
		/// Constructor with name
		/// </summary>
		/// <param name="name">The name of the pvp that caused this exception, be it a PVPI, IP etc</param>
		public CorruptMultiToneSerializationException(
			string name
		) : base()
		{
			// Name is the only extra state; the serialization constructor does not restore it, so
			// it is null after deserialization.
			this.Name = name;
		}
		/// <summary>
		/// Constructor with name and message
		/// </summary>
		/// <param name="name">The name of the pvp that caused this exception, be it a PVPI, IP etc</param>
		/// <param name="message">The explanation for this exception</param>
		public CorruptMultiToneSerializationException(
			string name,
			string message
		) : base(message)
		{
			this.Name = name;
		}
		/// <summary>
		/// Constructor with name, message and inner exception
		/// </summary>
		/// <param name="name">The name of the pvp that caused this exception, be it a PVPI, IP etc</param>
		/// <param name="message">The explanation for this exception</param>
		/// <param name="innerException">The inner exception that caused this exception to be thrown</param>
		public CorruptMultiToneSerializationException(
			string name,
			string message,
			Exception innerException
		) : base(message, innerException)
		{
			this.Name = name;
		}
		/// <summary>
		/// Constructor for serialization
		/// </summary>
		/// <param name="info">Serialization object that holds all the serialized data</param>
		/// <param name="context">Serialization context</param>
		protected CorruptMultiToneSerializationException(
			SerializationInfo info,
			StreamingContext context
		) : base(info, context)
		{
		}
		/// <summary>
		/// The identifier of the pvp 
		/// </summary>
		public string Name { get; }
	}
}
