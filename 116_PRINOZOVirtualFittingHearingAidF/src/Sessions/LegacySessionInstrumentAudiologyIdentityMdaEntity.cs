/*
 * Holds one audiology identity record as text properties. XmlSerializer fills it from the
 * AudiologyIdentityMDA element that the section class wraps. Each property reads the child element
 * with the same name, and a missing element leaves its property null.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentAudiologyIdentityMdaEntity
	{
		public string DevelopmentVersion { get; set; }
		public string ReleaseVersion { get; set; }
		public string ProductFamilyId { get; set; }
		public string ProductLineId { get; set; }
		public string MatrixPeakOutput { get; set; }
		public string MatrixGain { get; set; }
		public string MatrixSlope { get; set; }
		public string BrandingSoftwareCode { get; set; }
		public string DesignGroupId { get; set; }
		public string StyleId { get; set; }
		public string CircuitFeaturePackageId { get; set; }
		public string CircuitFeaturePackageId_MSBits { get; set; }
		public string IsBrandedBySuite { get; set; }
		public string SerialNumber { get; set; }
		public string BrandTime { get; set; }
		public string AidState { get; set; }
		public string FitDepthId { get; set; }
	}
}
