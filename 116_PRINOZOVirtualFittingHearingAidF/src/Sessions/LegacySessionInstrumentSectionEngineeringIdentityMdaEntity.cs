/*
 * Wraps the EngineeringIdentityMDA child of a section element; the property is null when that
 * child is absent.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSectionEngineeringIdentityMdaEntity
	{
		[XmlElement("EngineeringIdentityMDA")]
		public LegacySessionInstrumentEngineeringIdentityMdaEntity InstrumentEngineeringIdentityMda { get; set; }
	}
}
