/*
 * Remote message error kinds, and a base message interface that carries the error kind and text.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
	public enum ErrorType
	{
		None,
		Unknown
	}

	public interface IMessageBase : ITypedMessage
	{
		public ErrorType ErrorType { get; set; }
		public string ErrorMessage { get; set; }
	}
}
