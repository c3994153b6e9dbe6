/*
 * View model for a long process, with a caption, an activity flag and a close event.
 */
using System;

namespace ProFit.Application.FittingViews.CommonViewModels
{
	public interface ILongRunningProcessViewModel
	{
		bool IsActive { get; set; }
		string Caption { get; }
		event EventHandler CloseCommandExecuted;
	}
}
