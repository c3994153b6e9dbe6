/*
 * Defines a view model for a details panel that notifies bindings when its properties change.
 */
using System.ComponentModel;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
	public interface IAcousticAnalyzerDetailsViewModel : INotifyPropertyChanged
	{
		string DetailTitle { get; }
		bool IsCurrentMemoryEnabled { get; set; }
		bool IsActive { get; set; }
	}
}
