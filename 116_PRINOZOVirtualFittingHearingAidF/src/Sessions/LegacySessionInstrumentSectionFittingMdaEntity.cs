/*
 * Wraps the FittingMDA child of the section element; the property is null when that child is
 * absent.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSectionFittingMdaEntity
	{
		[XmlElement("FittingMDA")]
		public LegacySessionInstrumentFittingMdaEntity InstrumentFittingMda { get; set; }
	}
}
