using System;
using System.Runtime.Serialization;

namespace Telriria.Programmer.Core
{
	/// <summary>
	/// General purpose C# exception raised by the Telriria A1 Programmer library.
	/// </summary>
	[System.Serializable]
	public class TelririaProgrammerException : System.Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Telriria.Programmer.Core.TelririaProgrammerException"/> class.
		/// </summary>
		/// <param name="message">Message.</param>
		public TelririaProgrammerException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="T:Telriria.Programmer.Core.TelririaProgrammerException"/> class.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="innerException">Inner exception.</param>
		public TelririaProgrammerException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Needed by the serialization constructor of derived exceptions.
		/// </summary>
		protected TelririaProgrammerException(SerializationInfo info, StreamingContext ctx) : base (info, ctx)
		{
		}
	}
}
