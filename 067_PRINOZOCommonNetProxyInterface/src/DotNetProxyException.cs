using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PRINOZO.Common.NetProxyInterface.Commands;


namespace PRINOZO.Common.NetProxyInterface
{
	/// <summary>
	/// This exception is thrown when an error is retrieved back from dotNet Code Base after a call from Emulation interface
	/// </summary>
	[Serializable]
	public class DotNetProxyException : Exception
	{
		/// <summary>
		/// Exception constructor
		/// </summary>
		/// <param name="commandId">Command that caused the exception</param>
		/// <param name="message">exception message</param>
		public DotNetProxyException(ProxyCommandId commandId, string message) : base(message)
		{
			CommandId = commandId;
		}


		/// <summary>
		/// (Required) constructor used by .Net framework for serialization
		/// </summary>
		protected DotNetProxyException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// Restores the command id that GetObjectData stores under the same key, so a
			// serialized exception still reports which command failed.
			CommandId = (ProxyCommandId)serializationInfo.GetValue(nameof(CommandId), typeof(ProxyCommandId));
		}


		/// <summary>
		///     Adds the command id to the serialization data.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		/// <exception cref="System.Security.SecurityException"></exception>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base call must run first so the message and stack trace are stored along with
			// the command id.
			base.GetObjectData(info, context);
			// The key must match the one read in the serialization constructor, or deserialization
			// cannot find the command id.
			info.AddValue(nameof(CommandId), CommandId);
		}

		/// <summary>
		/// Command id for which the exception was thrown
		/// </summary>
		public ProxyCommandId CommandId { get; }
	}
}
