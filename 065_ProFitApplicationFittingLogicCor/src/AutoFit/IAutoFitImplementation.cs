/*
 * Declares the side-specific AutoFit engine: clearing, running an operation asynchronously with
 * cancellation, building a per-side result pair, processing that pair, and target matching. Every
 * call except result generation takes the same result cache, which is the state these calls share.
 */
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

using ProFit.Framework.Components;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
	public interface IAutoFitImplementation
	{
		FittingSide RunningOnSide { get; }

		void ClearAutoFit(FittingSide runOnSide, IAutoFitResultCache resultCache);

		Task RunAutoFitOnSideAsync(FittingSide runOnSides, AutoFitOperation autoFitOperation, IAutoFitResultCache resultCache, IAutoFitUiMediator mediator, CancellationToken token);

		IReadOnlyPair<AutoFitResult> GenerateAutoFitResults(FittingSide runOnSide, IAutoFitUiMediator uiMediator);

		FittingSide ProcessAutoFitResults(IReadOnlyPair<AutoFitResult> resultPair, IAutoFitResultCache resultCache);

		void DoTargetMatchForAutoFit(FittingSide runOnSide, IAutoFitResultCache resultCache);
	}
}
