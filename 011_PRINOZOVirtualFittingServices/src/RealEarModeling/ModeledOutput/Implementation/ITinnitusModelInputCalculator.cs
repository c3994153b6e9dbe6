/*
 * Single-method contract that builds the tinnitus model input Spectrum from the given circuit and
 * receiver model input data.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
	public interface ITinnitusModelInputCalculator
	{
		Spectrum GetTinnitusModelInput(IModelInputCircuitData modelInputCircuitData, IModelInputReceiverData modelInputReceiverData);
	}
}
