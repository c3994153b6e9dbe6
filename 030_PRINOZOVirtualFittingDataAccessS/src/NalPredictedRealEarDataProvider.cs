using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	/// <summary>
	/// This Provider will be used to get the NAL-NL2 predicted real-ear data for the Estimated Prescription Test.
	/// </summary>
	public class NalPredictedRealEarDataProvider : INalPredictedRealEarDataProvider
	{
		private readonly Services.TargetGeneration.Nl1Wrapper.INalNl2Service _nalNl2Service;
		/// <summary>
		/// With no service passed in, a NalNl2Service is created, so the parameter exists only to
		/// substitute another implementation.
		/// </summary>
		public NalPredictedRealEarDataProvider(Services.TargetGeneration.Nl1Wrapper.INalNl2Service nalNl2Service = null)
		{
			_nalNl2Service = nalNl2Service ?? new Services.TargetGeneration.Nl2.NalNl2Service();
		}

		/// <summary>
		/// Get Predicted Real Ear Unaided Response
		/// </summary>
		/// <returns></returns>
		public Spectrum GetRealEarUnaidedGain(DateTime birthDate, Gender gender)
		{
			return _nalNl2Service.GetRealEarUnaidedResponse(birthDate, gender);
		}

		/// <summary>
		/// Get Predicted Real Ear Insert Earphone Coupler Difference from the NAL
		/// </summary>
		/// <returns></returns>
		public Spectrum GetInsertRealEarCouplerDifference(DateTime birthDate, Gender gender)
		{
			return _nalNl2Service.GetRealEarCouplerDifference(birthDate, gender);
		}
	}
}
