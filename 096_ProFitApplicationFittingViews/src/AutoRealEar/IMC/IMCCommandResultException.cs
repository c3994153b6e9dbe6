/*
 * Wraps a measurement-tool command that came back with a result its caller would not accept. It
 * keeps the command, the return code and optional error details, and rebuilds the message from
 * them each time Message is read.
 */
using System;
using Himsa.IMC2.DataDefinitions;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
	internal class IMCCommandResultException : Exception
	{
		public IMCCommandEnum Command { get; }

		public IMC2RetParam Result { get; }

		public ErrorInfo? ErrorInfo { get; }

		/// <summary>
		/// Without error details the text is "Error executing command &lt;command&gt;.  Result:
		/// &lt;result&gt;". With details it adds ", Error Type: &lt;type&gt;, Error Status:
		/// &lt;status text&gt;".
		/// </summary>
		public override string Message
		{
			get
			{
				ErrorInfo? errorInfo = this.ErrorInfo;
				ErrorInfo? errorInfo2 = errorInfo;
				string result;
				if (errorInfo2 == null)
				{
					result = "Error executing command " + this.Command.ToString() + ".  Result: " + this.Result.ToString();
				}
				else
				{
					errorInfo = this.ErrorInfo;
					errorInfo2 = errorInfo;
					string[] messageParts = new string[8];
					messageParts[0] = "Error executing command ";
					messageParts[1] = this.Command.ToString();
					messageParts[2] = ".  Result: ";
					messageParts[3] = this.Result.ToString();
					messageParts[4] = ", Error Type: ";
					int errorTypeIndex = 5;
					errorInfo = this.ErrorInfo;
					errorInfo2 = errorInfo;
					IMCErrorType? imcerrorType = (errorInfo2 != null) ? new IMCErrorType?(errorInfo2.GetValueOrDefault().ErrorType) : null;
					messageParts[errorTypeIndex] = imcerrorType.ToString();
					messageParts[6] = ", Error Status: ";
					string[] array2 = messageParts;
					int statusTextIndex = 7;
					errorInfo = this.ErrorInfo;
					errorInfo2 = errorInfo;
					array2[statusTextIndex] = ((errorInfo2 != null) ? errorInfo2.GetValueOrDefault().StatusText : null);
					result = string.Concat(messageParts);
				}
				return result;
			}
		}

		/// <summary>
		/// errorInfo defaults to null, and a null errorInfo gives the shorter message without type
		/// and status.
		/// </summary>
		public IMCCommandResultException(IMCCommandEnum command, IMC2RetParam result, ErrorInfo? errorInfo = default(ErrorInfo?))
		{
			this.Command = command;
			this.Result = result;
			this.ErrorInfo = errorInfo;
		}
	}
}
