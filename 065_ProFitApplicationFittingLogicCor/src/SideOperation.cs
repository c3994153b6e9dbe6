/*
 * Delegate for any action that takes one FittingSide and returns nothing.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
	public delegate void SideOperation(FittingSide side);
}
