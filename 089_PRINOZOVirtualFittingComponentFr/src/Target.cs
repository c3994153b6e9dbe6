/*
 * Maps each input level category to a fitting spectrum and also carries patient data, linearity,
 * the formula name and a settable manual-creation flag. The copy constructor copies only these
 * properties, building a new PatientData from the source's birthdate and gender. The new target
 * starts with no entries, because the source's spectra are not copied.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	public class Target : Dictionary<InputLevelCategory, FittingSpectrum>, ITarget
	{
		public Target(IPatientData patientData, bool isLinear, FittingFormulaName fittingFormulaName, bool createdManually = false)
		{
			PatientData = patientData.ThrowIfNull(nameof(patientData));
			IsLinear = isLinear;
			FittingFormulaName = fittingFormulaName;
			CreatedManually = createdManually;
		}

		public Target(ITarget sourceTarget)
		{
			PatientData = new PatientData(sourceTarget.PatientData.Birthdate, sourceTarget.PatientData.Gender);
			IsLinear = sourceTarget.IsLinear;
			FittingFormulaName = sourceTarget.FittingFormulaName;
			CreatedManually = sourceTarget.CreatedManually;
		}

		#region Implementation of ITarget

		public IPatientData PatientData { get; }

		public bool IsLinear { get; }

		public FittingFormulaName FittingFormulaName { get; }

		public bool CreatedManually { get; set; }

		#endregion
	}
}
