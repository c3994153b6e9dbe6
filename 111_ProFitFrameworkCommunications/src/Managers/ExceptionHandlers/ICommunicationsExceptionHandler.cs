using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ProFit.Framework.Communications.Connection;

namespace ProFit.Framework.Communications.Managers.ExceptionHandlers
{
	using ProFit.Framework.Components;

	/// <summary>
	/// Each handler reports through CanHandle whether it accepts an exception, and Handle is only
	/// meant to be called for exceptions it accepts.
	/// </summary>
	internal interface ICommunicationsExceptionHandler
	{
		#region Methods

		/// <summary>
		/// Determines whether this exception handler is capable of handling the given exception
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		bool CanHandle(Exception exception);

		/// <summary>
		/// Handle any exceptions that occur on the device given.
		/// </summary>
		/// <param name="side"></param>
		/// <param name="errorMsg"></param>
		/// <param name="exception"></param>
		void Handle(FittingSide side, string errorMsg, Exception exception);

		#endregion
	}
}
