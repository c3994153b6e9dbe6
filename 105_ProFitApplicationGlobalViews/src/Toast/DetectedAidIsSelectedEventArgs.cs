/*
 * Event data carrying one flag, fixed at construction, that tells handlers whether to show a
 * dialog.
 */
using System;

namespace ProFit.Application.GlobalViews.Toast
{
	public class DetectedAidIsSelectedEventArgs : EventArgs
	{
		public DetectedAidIsSelectedEventArgs( bool showDialog )
		{
			this.ShowDialog = showDialog;
		}

		public bool ShowDialog { get; private set; }
	}
}
