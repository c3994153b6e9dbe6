using System;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.OfficeSystem
{
	/// <summary>Exception that is used throughout the ProFit Office System Framework.</summary>
	public class OfficeSystemException : ApplicationException
	{
		/// <summary>Empty constructor implementation.</summary>
		public OfficeSystemException()
			: this(String.Empty)
		{
		}

		/// <summary>Constructor with message string.</summary>
		/// <param name="message">This is the message that will appear for the exception.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public OfficeSystemException(string message)
			: this(message, null)
		{
		}

		/// <summary>Constructor with message string and inner exception.</summary>
		/// <param name="message">This is the message that will appear for the exception.</param>
		/// <param name="innerException">
		/// The original exception in the stack so that the proper stack trace can be
		/// preserved.
		/// </param>
		public OfficeSystemException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
