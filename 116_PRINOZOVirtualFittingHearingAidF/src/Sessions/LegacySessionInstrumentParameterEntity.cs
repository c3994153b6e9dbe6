/*
 * Maps one Parameter element from its ID, Value and Channel attributes; a missing Channel leaves
 * 0.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentParameterEntity
	{
		[XmlAttribute("ID")]
		public string Id { get; set; }
		[XmlAttribute]
		public string Value { get; set; }
		[XmlAttribute]
		public short Channel { get; set; }

		/// <summary>
		/// Returns Id, which is null when the ID attribute is absent.
		/// </summary>
		public override string ToString()
		{
			return Id;
		}
	}
}
