/*
 * Holds three text parts, each read from the child element with the same name.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentHybridIdEntity
	{
		public string PartA { get; set; }
		public string PartB { get; set; }
		public string PartC { get; set; }
	}
}
