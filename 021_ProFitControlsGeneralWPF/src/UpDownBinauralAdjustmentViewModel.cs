/*
 * Groups the three per-side adjustment view models that AdjustmentBinding copies onto the up/down
 * controls, and disposes those that implement IDisposable.
 */
using System;
using System.ComponentModel;

namespace ProFit.Controls.General.WPF
{
	public class UpDownBinauralAdjustmentViewModel : IDisposable, INotifyPropertyChanged
	{
		public IUpDownAdjustmentViewModel LeftAdjustment { get; set; }
		public IUpDownAdjustmentViewModel RightAdjustment { get; set; }
		public IUpDownAdjustmentViewModel BinauralAdjustment { get; set; }

		public IUpDownAdjustmentViewModel ActiveAdjustment { get; set; }

		/// <summary>
		/// A null side fails the is check and is skipped, so a partly filled instance can be
		/// disposed.
		/// </summary>
		public void Dispose()
		{
			if (LeftAdjustment is IDisposable) { ((IDisposable)LeftAdjustment).Dispose(); }
			if (RightAdjustment is IDisposable) { ((IDisposable)RightAdjustment).Dispose(); }
			if (BinauralAdjustment is IDisposable) { ((IDisposable)BinauralAdjustment).Dispose(); }
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
