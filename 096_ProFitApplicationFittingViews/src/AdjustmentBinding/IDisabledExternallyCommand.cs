/*
 * An ICommand with a settable DisabledExternally flag, kept internal to this assembly.
 */
using System.Windows.Input;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	internal interface IDisabledExternallyCommand : ICommand
	{
		bool DisabledExternally { get; set; }
	}
}
