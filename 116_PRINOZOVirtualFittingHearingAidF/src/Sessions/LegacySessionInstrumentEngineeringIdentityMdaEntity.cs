/*
 * Holds engineering identity values as text, each read from the child element with the same name,
 * plus the InstrumentHybridId child as a nested object.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentEngineeringIdentityMdaEntity
	{
		public string ManufacturerId { get; set; }
		public string ShellCode { get; set; }
		public string DevelopmentVersion { get; set; }
		public string ReleaseVersion { get; set; }
		public string PFS32CompatibleVersion { get; set; }
		public string ModelRevision { get; set; }
		public string EngineeringInstrumentID { get; set; }
		public string HardwareConfiguration { get; set; }
		public string IdentityType { get; set; }
		/// <summary>
		/// Null when the InstrumentHybridId element is absent.
		/// </summary>
		public LegacySessionInstrumentHybridIdEntity InstrumentHybridId { get; set; }
	}
}
