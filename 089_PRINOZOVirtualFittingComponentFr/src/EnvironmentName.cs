using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    [PublicAPI]
	public class EnvironmentName : StringEnumerationBase<EnvironmentName>
	{
		/// <summary>
		/// This instance has no type set, so EnvironmentType is resolved lazily through the
		/// registry.
		/// </summary>
		public EnvironmentName()
		{
		}

		public EnvironmentName([NotNull] string name, EnvironmentType environmentType)
			: this(name)
		{
			// Setting the type directly means the getter never has to search the registry for this
			// instance.
			_environmentType = environmentType;
			// Registering typed instances lets an instance built later from the same name alone,
			// with no type, take its type from the match here.
			EnvironmentsWithTypes.Add(this);
		}

		/// <summary>
		/// No type is recorded, so the type comes from the registry or defaults to Simple on first
		/// read.
		/// </summary>
		public EnvironmentName([NotNull] string name)
			: base(name)
		{
		}

/*
 * Predefined Environment names and their corresponding SFI environment enums
 */
        public static EnvironmentName Normal { get; } = new EnvironmentName("Normal");

		/// <summary>
		/// Disabled is the only entry typed Disabled, so IsDisabledEnvironment is true only for it
		/// or for an equal instance.
		/// </summary>
		public static EnvironmentName Disabled { get; } = new EnvironmentName("Disabled", VirtualFitting.ComponentFramework.Data.EnvironmentType.Disabled);
        public static EnvironmentName Music { get; } = new EnvironmentName("Music");
        public static EnvironmentName SmallGroup { get; } = new EnvironmentName("SmallGroup");
        public static EnvironmentName Crowd { get; } = new EnvironmentName("Crowd");
        public static EnvironmentName Restaurant { get; } = new EnvironmentName("Restaurant");
        public static EnvironmentName Traffic { get; } = new EnvironmentName("Traffic");
        public static EnvironmentName Theatre { get; } = new EnvironmentName("Theatre");

        /// <summary>
		/// Environment that is used when the Phone is in use (listening the human speaking over phone)
		/// </summary>
		public static EnvironmentName Telephone { get; } = new EnvironmentName("Telephone", VirtualFitting.ComponentFramework.Data.EnvironmentType.Telephone);

        /// <summary>
		/// Environment that is used when the Phone is in use and we also listen the environment sound 
		/// (in parallel of "who" is speaking over the phone). 
        /// This is used in some of the structures even if Real-Ear has multiple "automatic programs"
		/// </summary>
		public static EnvironmentName AutomaticTelephone { get; } = new EnvironmentName("AutomaticTelephone", VirtualFitting.ComponentFramework.Data.EnvironmentType.Telephone);
        public static EnvironmentName Telecoil { get; } = new EnvironmentName("Telecoil", VirtualFitting.ComponentFramework.Data.EnvironmentType.Telephone);

        /// <summary>
		/// Environment that is used when the Phone is in use and we also listen the environment sound 
		/// (in parallel of "who" is speaking over the phone). 
        /// This is used in some of the structures even if Real-Ear has multiple "automatic programs"
		/// </summary>
		public static EnvironmentName AutomaticTelecoil { get; } = new EnvironmentName("AutomaticTelecoil", VirtualFitting.ComponentFramework.Data.EnvironmentType.Telephone);
        public static EnvironmentName DirectAudioInput { get; } = new EnvironmentName("DirectAudioInput");
        public static EnvironmentName Television { get; } = new EnvironmentName("Television");

        /// <summary>
        /// Development contained
        /// </summary>
        public static EnvironmentName MusicJazz { get; } = new EnvironmentName("MusicJazz");

        /// <summary>
        /// Development contained
        /// </summary>
		public static EnvironmentName MusicRock { get; } = new EnvironmentName("MusicRock");

        /// <summary>
        /// Development contained
        /// </summary>
		public static EnvironmentName MusicClassical { get; } = new EnvironmentName("MusicClassical");

        /// <summary>
        /// Development contained
        /// </summary>
		public static EnvironmentName MusicCountry { get; } = new EnvironmentName("MusicCountry");
		public static EnvironmentName PediatricNoise { get; } = new EnvironmentName("PediatricNoise");

		/// <summary>
		/// These carry TelephoneOffsets despite the "Normal" prefix, so
		/// IsTelephoneRelatedEnvironment is true for them.
		/// </summary>
		public static EnvironmentName NormalOffset0db { get; } = new EnvironmentName("NormalOffset0db", VirtualFitting.ComponentFramework.Data.EnvironmentType.TelephoneOffsets);
		public static EnvironmentName NormalOffsetMinus6db { get; } = new EnvironmentName("NormalOffsetMinus6db", VirtualFitting.ComponentFramework.Data.EnvironmentType.TelephoneOffsets);
		public static EnvironmentName NormalOffsetMinus10db { get; } = new EnvironmentName("NormalOffsetMinus10db", VirtualFitting.ComponentFramework.Data.EnvironmentType.TelephoneOffsets);
		public static EnvironmentName NormalOffsetMinus16db { get; } = new EnvironmentName("NormalOffsetMinus16db", VirtualFitting.ComponentFramework.Data.EnvironmentType.TelephoneOffsets);
		public static EnvironmentName NormalOffsetMinus40db { get; } = new EnvironmentName("NormalOffsetMinus40db", VirtualFitting.ComponentFramework.Data.EnvironmentType.TelephoneOffsets);
		
		public static EnvironmentName Tinnitus { get; } = new EnvironmentName("Tinnitus");

		public static EnvironmentName AutomaticWirelessOff { get; } = new EnvironmentName("AutomaticWirelessOff");

		/// <summary>
		/// No type is given, so EnvironmentType resolves to Simple unless a typed entry with this
		/// name exists.
		/// </summary>
		public static EnvironmentName TelecoilLoop { get; } = new EnvironmentName("TelecoilLoop");

		public static EnvironmentName Mute { get; } = new EnvironmentName("Mute");

		public static EnvironmentName Outdoors { get; } = new EnvironmentName("Outdoors");

		public static EnvironmentName ReceiveStreamingFromAcousticMicOn0dB { get; } = new EnvironmentName("ReceiveStreamingFromAcousticMicOn0dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);
		public static EnvironmentName ReceiveStreamingFromAcousticMicOnMinus3dB { get; } = new EnvironmentName("ReceiveStreamingFromAcousticMicOnMinus3dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);
		public static EnvironmentName ReceiveStreamingFromAcousticMicOnMinus6dB { get; } = new EnvironmentName("ReceiveStreamingFromAcousticMicOnMinus6dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);
		public static EnvironmentName ReceiveStreamingFromAcousticMicOnMinus9dB { get; } = new EnvironmentName("ReceiveStreamingFromAcousticMicOnMinus9dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);

		/// <summary>
		/// ReceiveStreaming where the stream comes through the receiver
		/// </summary>
		public static EnvironmentName ReceiveStreamingFromAcoustic { get; } = new EnvironmentName("ReceiveStreamingFromAcoustic", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);

        /// <summary>
        /// ReceiveStreaming where the stream comes directly to the phones
        /// </summary>
        public static EnvironmentName ReceiveStreamingFromNonAcousticMicOn0dB { get; } = new EnvironmentName("ReceiveStreamingFromNonAcousticMicOn0dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);
        public static EnvironmentName ReceiveStreamingFromNonAcousticMicOnMinus3dB { get; } = new EnvironmentName("ReceiveStreamingFromNonAcousticMicOnMinus3dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);
        public static EnvironmentName ReceiveStreamingFromNonAcousticMicOnMinus6dB { get; } = new EnvironmentName("ReceiveStreamingFromNonAcousticMicOnMinus6dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);
        public static EnvironmentName ReceiveStreamingFromNonAcousticMicOnMinus9dB { get; } = new EnvironmentName("ReceiveStreamingFromNonAcousticMicOnMinus9dB", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);

        /// <summary>
        /// ReceiveStreaming where the stream comes directly to the phones
        /// </summary>
        public static EnvironmentName ReceiveStreamingFromNonAcoustic { get; } = new EnvironmentName("ReceiveStreamingFromNonAcoustic", VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets);

        /// <summary>
		/// general streaming. You cannot connect to streaming when you are in Normal anymore since structure 17.0
		/// Structure dependency: You should not hire this or children of this since 17.0 because they will not work
		/// </summary>
		public static EnvironmentName Streaming { get; } = new EnvironmentName("Streaming");

		/// <summary>
		/// The stored name is "Patient", not the property name. Lookups and comparisons by name
		/// must use "Patient".
		/// </summary>
		public static EnvironmentName PatientConfigured { get; } = new EnvironmentName("Patient");

        /// <summary>
        /// Alias for TelecoilLoop (structure 16)
        /// </summary>
        public static EnvironmentName MaskMode { get; } = new EnvironmentName("MaskMode");


		/// <summary>
		/// The list is created on first access through EnvironmentsWithTypes. It only ever receives
		/// instances built with an explicit type.
		/// </summary>
		private static List<EnvironmentName> _environmentsWithTypes;

		private static List<EnvironmentName> EnvironmentsWithTypes => ThreadSafe.LazyInit(ref _environmentsWithTypes);

		/// <summary>
		/// Returns true on <c>NonAcousticEnvironment</c>, <c>ReceiveStreamingFromAcousticMicOn0dB</c>,
		/// <c>ReceiveStreamingFromNonAcousticMicOn0dB</c> and <c>ReceiveStreamingFromNonAcousticMicOn0dB</c>
		/// environment. Returns false for "normal" environments (Restaurant, Traffic, Office noise, etc).
		/// </summary>
		public bool IsNonAcousticEnvironment =>
			IsNonAcousticEnvironmentWithNoMicrophone || this == Streaming || IsReceiveStreaming;

		/// <summary>
		/// Returns true on <c>AutomaticTelecoil</c>, <c>Telecoil</c>, <c>ReceiveStreamingFromAcoustic</c>,
		/// <c>ReceiveStreamingFromNonAcoustic</c> and <c>TelecoilLoop</c> environment. Returns false for the other
        /// environments including <c>Streaming</c> which <i>does</i> have the microphone on.
		/// </summary>
		public bool IsNonAcousticEnvironmentWithNoMicrophone => 
			this.IsAnyOf(AutomaticTelecoil, Telecoil, ReceiveStreamingFromAcoustic,
		                 ReceiveStreamingFromNonAcoustic, TelecoilLoop);

		/// <summary>
		/// Ordinal, case-sensitive substring test. For example,
		/// "ReceiveStreamingFromNonAcousticMicOnMinus3dB" contains "NonAcoustic" and gives true,
		/// while "ReceiveStreamingFromAcoustic" does not and gives false.
		/// </summary>
		public bool IsReceiveStreamingFromNonAcoustic => IsReceiveStreaming && !(Name.IndexOf("NonAcoustic", StringComparison.Ordinal) < 0);

		/// <summary>
		/// This goes by name text, not EnvironmentType. Any name containing "ReceiveStreaming" in
		/// this exact case counts, including names not predefined here.
		/// </summary>
		public bool IsReceiveStreaming => Name.IndexOf("ReceiveStreaming", StringComparison.Ordinal) >= 0;
		/// <summary>
		/// This is defined as the negation of the non-acoustic check because every non-acoustic
		/// name also contains "Acoustic". A plain "Acoustic" substring test would match both
		/// families.
		/// </summary>
		public bool IsReceiveStreamingFromAcoustic => IsReceiveStreaming && !IsReceiveStreamingFromNonAcoustic;

		/// <summary>
		/// Only these two automatic entries count. AutomaticWirelessOff is not included.
		/// </summary>
		public bool IsAutomaticEnvironment => this.IsAnyOf(AutomaticTelecoil, AutomaticTelephone);
		/// <summary>
		/// Both offset families count as telephone related, so this is wider than
		/// IsTelephoneOrLoopEnvironment. NormalOffset0db gives true here but false there.
		/// </summary>
		public bool IsTelephoneRelatedEnvironment => EnvironmentType == VirtualFitting.ComponentFramework.Data.EnvironmentType.Telephone ||
			EnvironmentType == VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreamingOffsets ||
			EnvironmentType == VirtualFitting.ComponentFramework.Data.EnvironmentType.TelephoneOffsets;

		/// <summary>
		/// TelecoilLoop is created without a type and so resolves to Simple. It has to be named
		/// explicitly to be counted here.
		/// </summary>
		public bool IsTelephoneOrLoopEnvironment => EnvironmentType == VirtualFitting.ComponentFramework.Data.EnvironmentType.Telephone || this == TelecoilLoop;
		public bool IsDisabledEnvironment => EnvironmentType == VirtualFitting.ComponentFramework.Data.EnvironmentType.Disabled;

		/// <summary>
		/// TelecoilLoop is named separately for the same reason: its EnvironmentType is Simple.
		/// </summary>
		public bool IsTelecoilEnvironment => IsTelecoilWithoutLoopEnvironment || this == TelecoilLoop;

		/// <summary>
		/// TelecoilLoop is left out, unlike in IsTelecoilEnvironment.
		/// </summary>
		public bool IsTelecoilWithoutLoopEnvironment => this.IsAnyOf(AutomaticTelecoil, Telecoil);
		/// <summary>
		/// TelecoilLoop is also left out here, although IsTelephoneOrLoopEnvironment includes it.
		/// </summary>
		public bool IsTransmitterEnvironment => this.IsAnyOf(AutomaticTelecoil, Telecoil, Telephone, AutomaticTelephone);
		/// <summary>
		/// Streaming is listed separately because it has no type and its name does not contain
		/// "ReceiveStreaming".
		/// </summary>
		public bool IsStreamingRelated => IsReceiveStreaming || this == Streaming;
		public EnvironmentType EnvironmentType
		{
			get
			{
				// The lookup runs at most once per instance. Every later read returns the cached
				// value.
				if (!_environmentType.HasValue)
				{
					// The match uses Equals, not reference equality, so a separate instance with a
					// registered name resolves to that entry's type.
					var environmentType = EnvironmentsWithTypes.FirstOrDefault(env => env.Equals(this));
					// A name with no typed entry falls back to Simple. The result is cached, so an
					// instance that resolved to Simple stays Simple even if a typed entry with its
					// name is added later.
					_environmentType = environmentType?.EnvironmentType ?? VirtualFitting.ComponentFramework.Data.EnvironmentType.Simple;
				}

				return _environmentType.Value;
			}
		}

		// Cache the Enum at the first request
		private EnvironmentType? _environmentType;
    }
}
