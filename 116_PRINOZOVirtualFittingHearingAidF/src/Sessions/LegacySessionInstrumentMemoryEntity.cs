/*
 * Maps a Memory element, whose Type attribute fills Name, together with its repeated Parameter
 * children.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentMemoryEntity
	{
		[XmlAttribute("Type")]
		public string Name { get; set; }
		[XmlAttribute]
		public string SerializationParameterFormat { get; set; }
		
		/// <summary>
		/// No wrapper element: each Parameter child directly under Memory becomes one array item.
		/// </summary>
		[XmlElement("Parameter", IsNullable = true)]
		public LegacySessionInstrumentParameterEntity[] InstrumentParameter { get; set; }
	}
}
