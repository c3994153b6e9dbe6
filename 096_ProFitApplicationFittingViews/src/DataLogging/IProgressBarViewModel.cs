using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DataLogging
{
	/// <summary>
	/// interface for the progress bar that shows up in the Bar Graph and Rainbow data view in cases where volume control settings changes. Displays a
	/// range of volume corresponding to when analog and digital volume control settings changed
	/// </summary>
	public interface IProgressBarViewModel
	{
		/// <summary>
		/// Selection range values are read-only and derived from the min, max and steps.
		/// </summary>
		int AverageStep { get; }
		string FormattedSelectionRange { get; set; }
		int MaximumSetting { get; set; }
		int MinimumSetting { get; set; }
		int ProgrammedSetting { get; set; }
		/// <summary>
		/// SelectionRange runs from SelectionRangeMinimum to SelectionRangeMaximum.
		/// </summary>
		int SelectionRange { get; }
		int SelectionRangeMaximum { get; }
		int SelectionRangeMinimum { get; }
		FittingSide Side { get; }
		IEnumerable<int> Steps { get; set; }
		string ToolTip { get; }
	}
}
