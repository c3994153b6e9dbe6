using System;
using System.Windows.Input;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
	//Intended to launch a word document, but NOT wait for it to close!
	public class LinkToDocumentCommand : ICommand
	{
		public string Filename { get; set; }
		public bool CanExecute( object parameter ) => true;

		public event EventHandler CanExecuteChanged;

		public void Execute( object parameter )
		{
			var step = new System.Diagnostics.ProcessStartInfo(Filename)
			{
				UseShellExecute = true
			};
			System.Diagnostics.Process.Start(step);
		}
	}
}
