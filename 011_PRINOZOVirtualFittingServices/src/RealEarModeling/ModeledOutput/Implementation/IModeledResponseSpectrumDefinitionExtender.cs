/*
 * Contract that returns a read-only list of integers supplementing the modeled response spectrum
 * definition.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
	public interface IModeledResponseSpectrumDefinitionExtender
	{
		IReadOnlyList<int> GetModeledResponseSupplement();
	}
}
