using System;

namespace ProFit.OfficeSystem
{
	/// <summary>Exception that is used when a action is not found.</summary>
	public class OfficeSystemItemNotFoundException : OfficeSystemException
	{
		/// <summary>Empty constructor implementation.</summary>
		public OfficeSystemItemNotFoundException()
			: this(string.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Constructor initialized using the specified <paramref name="actionId" />.
		/// </summary>
		/// <param name="actionId">The ID of the action that was not found.</param>
		public OfficeSystemItemNotFoundException(object actionId)
			: this(actionId, String.Empty)
		{
		}

		/// <summary>
		/// Constructor initialized using the specified <paramref name="actionId" /> and <paramref name="message" />.
		/// </summary>
		/// <param name="actionId">The ID of the action that was not found.</param>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		public OfficeSystemItemNotFoundException(object actionId, string message)
			: this(actionId, message, null)
		{
		}

		/// <summary>
		/// Constructor initialized using the specified <paramref name="actionId" />, <paramref name="message" />, and
		/// <paramref name="innerException" />.
		/// </summary>
		/// <param name="actionId">The ID of the action that was not found.</param>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The <see cref="OfficeSystemException" /> that is the cause of the current exception.</param>
		public OfficeSystemItemNotFoundException(object actionId, string message, Exception innerException)
			: base(message, innerException)
		{
			// ActionId may be any object, including null or an empty string from the parameterless
			// constructor.
			ActionId = actionId;
		}

		/// <summary>Gets the ID of the <see cref="IOfficeSystemItem">action</see> that was not found.</summary>
		public object ActionId
		{
			get;
		}
	}
}
