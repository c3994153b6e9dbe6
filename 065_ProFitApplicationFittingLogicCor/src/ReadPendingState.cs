/*
 * Pending-read status, where Undefined is zero and CannotDetermine is distinct from both definite
 * answers.
 */
namespace ProFit.Application.FittingLogicCore;

public enum ReadPendingState
{
	Undefined,
	CannotDetermine,
	NoReadsPending,
	ReadsPending
}
