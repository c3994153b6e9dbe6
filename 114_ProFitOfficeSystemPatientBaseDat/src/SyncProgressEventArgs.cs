/*
 * Event data that carries a list of sync progress items to subscribers.
 */
using System;
using System.Collections.Generic;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Data
{
	public class SyncProgressEventArgs : EventArgs
	{
		public List<SyncProgressItem> ProgressItems { get; set; }
	}
}
