/*
 * Maps SectionLinkedMemories with no members, so any child content is skipped when read.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSectionLinkedMemoriesEntity
	{
	}
}
