using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	/// <summary>
	/// Contains details about the fitting associated with the gain/output that is provided
	/// by the accociated processor.
	/// </summary>
	public class DetailedTarget : IDetailedTarget
	{
		public DetailedTarget(IDictionary<InputLevelCategory, ISpectrumCalculation> targetDetails, FittingFormulaName fittingFormulaName)
		{
			// The dictionary is stored by reference, not copied.
			TargetDetails = targetDetails.ThrowIfNull(nameof(targetDetails));
			FittingFormulaName = fittingFormulaName;
		}

		/// <summary>
		/// The gain/output for each <see cref="InputLevelCategory"/>.
		/// </summary>
		public IDictionary<InputLevelCategory, ISpectrumCalculation> TargetDetails { get; }

		/// <summary>
		/// The name of the fitting formula that has been used to generate the target details.
		/// </summary>
		public FittingFormulaName FittingFormulaName { get; }
	}
}
