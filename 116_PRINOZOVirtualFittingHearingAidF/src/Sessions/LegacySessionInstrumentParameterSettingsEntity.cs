/*
 * Wraps the single Memory element of a ParameterSettings element.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentParameterSettingsEntity
	{
		[XmlElement("Memory")]
		public LegacySessionInstrumentMemoryEntity InstrumentMemory { get; set; }

		/// <summary>
		/// Requires InstrumentMemory to be set; with no Memory element this throws
		/// NullReferenceException.
		/// </summary>
		public override string ToString()
		{
			return InstrumentMemory.Name;
		}
	}
}
