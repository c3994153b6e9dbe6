/*
 * Maps one ParameterSettings child, the common step from each section property down through Memory
 * to Parameter elements.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSettingsCollectionEntity
	{
		[XmlElement("ParameterSettings")]
		public LegacySessionInstrumentParameterSettingsEntity InstrumentParameterSettings { get; set; }
	}
}
