/*
 * Maps the FittingMDA element to a flat set of text properties, one per child element with the
 * same name, so the property list fixes the XML shape rather than arrays or dictionaries. No value
 * is parsed or checked: numbers, flags and times stay as the strings found in the XML, and a
 * missing element leaves its property null. Any code that needs a number must therefore convert it
 * itself. Indexed groups are spelled out as numbered properties, so another index means adding a
 * property whose name matches the new element.
 */
using System;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentFittingMdaEntity
	{
		/// <summary>
		/// Version values are text, so an ordinal string comparison puts "10" before "9"; parse
		/// them before comparing.
		/// </summary>
		public string DevelopmentVersion { get; set; }
		public string ReleaseVersion { get; set; }
		/// <summary>
		/// Six slots, Memory0 to Memory5; the same six-slot pattern repeats for environments,
		/// expansion modes and the tie settings further down.
		/// </summary>
		public string Memory0ThresholdSpectrumType { get; set; }
		public string Memory1ThresholdSpectrumType { get; set; }
		public string Memory2ThresholdSpectrumType { get; set; }
		public string Memory3ThresholdSpectrumType { get; set; }
		public string Memory4ThresholdSpectrumType { get; set; }
		public string Memory5ThresholdSpectrumType { get; set; }
		/// <summary>
		/// Memory0Environment and MemoryEnvironment0 are separate elements. If two properties map
		/// to the same XML name, XmlSerializer rejects the type, so these names must stay distinct.
		/// </summary>
		public string Memory0Environment { get; set; }
		public string MemoryEnvironment0 { get; set; }
		/// <summary>
		/// The _MSBits companions exist for memories 0 to 3 only, so an MSBits element for memory 4
		/// or 5 has no property and is skipped on read.
		/// </summary>
		public string MemoryEnvironment0_MSBits { get; set; }
		public string Memory1Environment { get; set; }
		public string MemoryEnvironment1 { get; set; }
		public string MemoryEnvironment1_MSBits { get; set; }
		public string Memory2Environment { get; set; }
		public string MemoryEnvironment2 { get; set; }
		public string MemoryEnvironment2_MSBits { get; set; }
		public string Memory3Environment { get; set; }
		public string MemoryEnvironment3 { get; set; }
		public string MemoryEnvironment3_MSBits { get; set; }
		public string Memory4Environment { get; set; }
		public string MemoryEnvironment4 { get; set; }
		public string Memory5Environment { get; set; }
		public string MemoryEnvironment5 { get; set; }
		public string Memory0ExpansionMode { get; set; }
		public string Memory1ExpansionMode { get; set; }
		public string Memory2ExpansionMode { get; set; }
		public string Memory3ExpansionMode { get; set; }
		public string Memory4ExpansionMode { get; set; }
		public string Memory5ExpansionMode { get; set; }
		public string FittingFormula { get; set; }
		public string AudiogramThresholdSource { get; set; }
		public string AudiogramUCLSource { get; set; }
		public string AudiogramBCLSource { get; set; }
		public string Side { get; set; }
		/// <summary>
		/// Flags are strings too, so a value such as True or 1 passes through unchanged, and no
		/// boolean conversion rejects other text.
		/// </summary>
		public string FittedAsBinaural { get; set; }
		/// <summary>
		/// Eleven points, indexes 0 to 10; the bone conduction, UCL and both point-type groups
		/// below use the same 0 to 10 range.
		/// </summary>
		public string AudiogramThreshold0 { get; set; }
		public string AudiogramThreshold1 { get; set; }
		public string AudiogramThreshold2 { get; set; }
		public string AudiogramThreshold3 { get; set; }
		public string AudiogramThreshold4 { get; set; }
		public string AudiogramThreshold5 { get; set; }
		public string AudiogramThreshold6 { get; set; }
		public string AudiogramThreshold7 { get; set; }
		public string AudiogramThreshold8 { get; set; }
		public string AudiogramThreshold9 { get; set; }
		public string AudiogramThreshold10 { get; set; }
		public string BoneConductionThreshold0 { get; set; }
		public string BoneConductionThreshold1 { get; set; }
		public string BoneConductionThreshold2 { get; set; }
		public string BoneConductionThreshold3 { get; set; }
		public string BoneConductionThreshold4 { get; set; }
		public string BoneConductionThreshold5 { get; set; }
		public string BoneConductionThreshold6 { get; set; }
		public string BoneConductionThreshold7 { get; set; }
		public string BoneConductionThreshold8 { get; set; }
		public string BoneConductionThreshold9 { get; set; }
		public string BoneConductionThreshold10 { get; set; }
		public string UCL0 { get; set; }
		public string UCL1 { get; set; }
		public string UCL2 { get; set; }
		public string UCL3 { get; set; }
		public string UCL4 { get; set; }
		public string UCL5 { get; set; }
		public string UCL6 { get; set; }
		public string UCL7 { get; set; }
		public string UCL8 { get; set; }
		public string UCL9 { get; set; }
		public string UCL10 { get; set; }
		/// <summary>
		/// Times such as this one and FitTime stay as raw text with no DateTime parsing, so their
		/// format is whatever the XML holds.
		/// </summary>
		public string DataLogClearedTimeInUTC { get; set; }
		/// <summary>
		/// This group runs from Memory0 to Memory7, eight slots, unlike the six-slot memory groups
		/// above.
		/// </summary>
		public string MusicAdaptationLevelMemory0 { get; set; }
		public string MusicAdaptationLevelMemory1 { get; set; }
		public string MusicAdaptationLevelMemory2 { get; set; }
		public string MusicAdaptationLevelMemory3 { get; set; }
		public string MusicAdaptationLevelMemory4 { get; set; }
		public string MusicAdaptationLevelMemory5 { get; set; }
		public string MusicAdaptationLevelMemory6 { get; set; }
		public string MusicAdaptationLevelMemory7 { get; set; }
		public string UserTestMode { get; set; }
		public string FitTime { get; set; }
		public string HAFirmwareUpgradeStatus { get; set; }
		/// <summary>
		/// Indexed 0 to 10 like AudiogramThreshold; nothing in this class ties an entry to the
		/// threshold with the same index.
		/// </summary>
		public string ACAudiogramPointType0 { get; set; }
		public string ACAudiogramPointType1 { get; set; }
		public string ACAudiogramPointType2 { get; set; }
		public string ACAudiogramPointType3 { get; set; }
		public string ACAudiogramPointType4 { get; set; }
		public string ACAudiogramPointType5 { get; set; }
		public string ACAudiogramPointType6 { get; set; }
		public string ACAudiogramPointType7 { get; set; }
		public string ACAudiogramPointType8 { get; set; }
		public string ACAudiogramPointType9 { get; set; }
		public string ACAudiogramPointType10 { get; set; }
		public string BCAudiogramPointType0 { get; set; }
		public string BCAudiogramPointType1 { get; set; }
		public string BCAudiogramPointType2 { get; set; }
		public string BCAudiogramPointType3 { get; set; }
		public string BCAudiogramPointType4 { get; set; }
		public string BCAudiogramPointType5 { get; set; }
		public string BCAudiogramPointType6 { get; set; }
		public string BCAudiogramPointType7 { get; set; }
		public string BCAudiogramPointType8 { get; set; }
		public string BCAudiogramPointType9 { get; set; }
		public string BCAudiogramPointType10 { get; set; }
		public string AidInTestMode { get; set; }
		public string SessionID { get; set; }
		public string EarHookID { get; set; }
		public string EarbudID { get; set; }
		public string EarpieceID { get; set; }
		public string BestFitParameterSetVersion { get; set; }
		public string UseMeasuredRECD { get; set; }
		public string AutoFitHasRun { get; set; }
		public string ProcessedAutoPathCondition { get; set; }
		public string ReceiverChangePromptOccurred { get; set; }
		public string ReceiverChangeInProgress { get; set; }
		public string IsRealEarCapable { get; set; }
		public string IsTestREMToneLevelSetToPediatric { get; set; }
		public string ExperienceManagerLevel { get; set; }
		public string UseAdvancedRealEarModelError { get; set; }
		public string ARESoftInputLevel { get; set; }
		public string AREAverageInputLevel { get; set; }
		public string GaltetoTelephoneBeepTonesEnabled { get; set; }
		public string GaltetoTelephoneBeepTonesLevelOffsetFrom60dB { get; set; }
		public string TouchMemoryAndVolumeControlConfigurationPromptOccurred { get; set; }
		public string PediatricGroup { get; set; }
		public string ExperienceLevelGeneration2 { get; set; }
		public string InitialFitExperienceLevel { get; set; }
		public string PatientName { get; set; }
		public string DisplayPair { get; set; }
		public string FunctionsLikeDRVC { get; set; }
		public string WirelessRemoteType { get; set; }
		public string WirelessRemoteStyle { get; set; }
		public string RemoteMicEnabled { get; set; }
		public string MiniMobileEnabled { get; set; }
		public string PushButtonMixed { get; set; }
		public string ChangedByBestFitPro { get; set; }
		public string VentID { get; set; }
		public string VentSetByInspire { get; set; }
		public string GaltetoTelephoneBackCompatHasBeenRun { get; set; }
		/// <summary>
		/// Six tie settings, Memory0 to Memory5, with the same slot count as the threshold spectrum
		/// types.
		/// </summary>
		public string Memory0TieGSoftAndGAverageTogether { get; set; }
		public string Memory1TieGSoftAndGAverageTogether { get; set; }
		public string Memory2TieGSoftAndGAverageTogether { get; set; }
		public string Memory3TieGSoftAndGAverageTogether { get; set; }
		public string Memory4TieGSoftAndGAverageTogether { get; set; }
		public string Memory5TieGSoftAndGAverageTogether { get; set; }
		public string HaLockCode { get; set; }
		public string SubscriptionEnabled { get; set; }
		public string RicReceiverType { get; set; }
		public string AllowedToBeReadByAnyZenrovioInspire { get; set; }
		public string AutoAcclimatizationStartLevel { get; set; }
		public string AdaptiveExpansionApplied { get; set; }
		public string FirstTargetMatchAppliedToMem6 { get; set; }
		public string CheckForFittingFormulaConflict { get; set; }
		public string CapacitanceSwitchConfigurationPromptOccurred { get; set; }
		/// <summary>
		/// The E2E flags are independent strings; nothing here keeps them consistent with each
		/// other or with IsTinnitusEnabledInAnyMemory.
		/// </summary>
		public string E2ETinnitusEnabled { get; set; }
		public string E2EMuteEnabled { get; set; }
		public string E2EVolumeControlEnabled { get; set; }
		public string E2EMemoryEnabled { get; set; }
		public string E2EAccessoryStreamEnabled { get; set; }
		public string CloudRemoteProgrammingEnabled { get; set; }
		/// <summary>
		/// A FittingMDA child element with no matching property is skipped on read, so it is lost
		/// if the object is written back out.
		/// </summary>
		public string IsTinnitusEnabledInAnyMemory { get; set; }
	}
}
