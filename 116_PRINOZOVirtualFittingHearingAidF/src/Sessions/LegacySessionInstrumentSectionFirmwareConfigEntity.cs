/*
 * Wraps a FirmwareConfiguration child element, which uses the property name since no XML name is
 * given.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSectionFirmwareConfigEntity
	{
		public LegacySessionInstrumentFirmwareConfigurationEntity FirmwareConfiguration { get; set; }
	}
}
