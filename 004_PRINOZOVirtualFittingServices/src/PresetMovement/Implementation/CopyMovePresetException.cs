/*
 * Exception for an invalid preset copy or move. It can carry a string resource key, so a caller
 * can show a translated message instead of the fixed English text.
 */
using System;
using System.Runtime.Serialization;
using PRINOZO.Resources;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
	[Serializable]
	public class CopyMovePresetException : Exception
	{
		/// <summary>
		/// Keeps its default value under every constructor except the one that takes a key.
		/// </summary>
		public DORMEREX2StringKeys MessageStringKey { get; }

		public CopyMovePresetException() : base("The preset action you are trying to do is invalid.")
		{
		}

		public CopyMovePresetException(DORMEREX2StringKeys messageStringKey) : base("Copy/Move Memory Exception. Use MessageStringKey property to obtain translated message")
		{
			MessageStringKey = messageStringKey;
		}

		public CopyMovePresetException(string message, Exception inner) : base(message, inner)
		{
		}

		protected CopyMovePresetException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Adds MessageStringKey under that name to the serialized data, then the base exception
		/// fields; a null info throws ArgumentNullException.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			info.AddValue("MessageStringKey", MessageStringKey);
			base.GetObjectData(info, context);
		}
	}
}
