/*
 * Maps the indicators section to one settings collection per indicator element. None of the
 * properties gives an XML name, so each reads the child element with its own name. Every
 * collection nests ParameterSettings, Memory and Parameter elements, so indicator values end up as
 * the Id, Value and Channel attributes of Parameter. An indicator element missing from the XML
 * leaves its property null, so readers must check each one before walking down.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSectionIndicatorsEntity
	{
		/// <summary>
		/// The EEPROM_ prefix is part of the XML element name; renaming the property without adding
		/// an XmlElement name would stop these elements from being read.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity EEPROM_VoiceIndicatorSpecifications { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity EEPROM_ToneIndicatorSpecifications { get; set; }
		/// <summary>
		/// Every RAM_ property below shares the one collection type; they differ only in the
		/// element name each binds.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_PreCue { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_PostCue { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_DtmfEeFail { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_DtmfLock { get; set; }
		/// <summary>
		/// The casing differs from neighbours such as DtmfLock. XML names are case-sensitive, so
		/// each property must match the XML spelling exactly.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_DTMFTimeOut { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_DtmfUnlock { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_EnableNoiseControl { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_LowBatteryShutdown { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_LowBatteryWarning { get; set; }
		/// <summary>
		/// The numbered memory-change elements run from 1 to 5 here; MemoryChangeTo6 is declared
		/// further down.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_MemoryChangeTo1 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_MemoryChangeTo2 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_MemoryChangeTo3 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_MemoryChangeTo4 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_MemoryChangeTo5 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_Mute { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_PowerOn { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_TinnitusVCDefault { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_TinnitusVCMax { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_TinnitusVCMin { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_UseCasesFlags { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_VCDefault { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_VCMax { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_VCMin { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_ANCS_Email { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_ANCS_Schedule { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_ANCS_Social { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_MemoryChangeTo6 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_RemoteControlPair { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_TinnitusVCIntermediate { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_VCIntermediate { get; set; }
		/// <summary>
		/// Balance, VC and TinnitusVC settings are each spread over several separate collection
		/// properties with no shape enforced between them.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_BalanceDefault { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_BalanceInterAboveDef { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_BalanceInterBelowDef { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_BalanceMax { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_BalanceMin { get; set; }
		/// <summary>
		/// The collection type maps one ParameterSettings element, so each indicator reads into a
		/// single Memory block.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_EnableAudioStream { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_InFieldPair { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_InFieldPairFail { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_PhoneAlert { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_StartXStrm { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_StopXStrm { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_VCInterAboveDef { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_VCInterBelowDef { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_TinnitusVCInterAboveDef { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_TinnitusVCInterBelowDef { get; set; }
		/// <summary>
		/// A null property is left out when the object is serialized, so a missing indicator stays
		/// missing on a round trip.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity RAM_Indicator_PowerOff { get; set; }
	}
}
