/*
 * A bindable, disposable integer position adjustment bounded by Minimum and Maximum. It supplies
 * tooltip and performance text for any given position.
 */
using System.ComponentModel;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface IPositionAdjustmentViewModel : INotifyPropertyChanged, System.IDisposable
	{
		bool IsEnabled { get; }
		int Value { get; set; }
		int Maximum { get; }
		int Minimum { get; }
		string ToolTipText { get; }
		string ToolTipTextBase { get; }
		string CurrentSelectionText { get; }
		string GetPerformanceStringForPosition(int position);
		string GetToolTipForPosition(int position);
		void SetValueInRange(int newValue);
	}
}
