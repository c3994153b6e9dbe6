/*
 * Event data that tells handlers which ActionChangedType an audiogram change was.
 */
using System;

namespace ProFit.OfficeSystem
{
	public class AudiogramChangedEventArgs : EventArgs
	{
		public readonly ActionChangedType Type;

		public AudiogramChangedEventArgs(ActionChangedType type)
		{
			Type = type;
		}
	}
}
