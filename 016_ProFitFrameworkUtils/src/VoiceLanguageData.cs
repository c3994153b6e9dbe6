using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Framework.Utils
{
	/// <summary>
	/// A structure containing information about a specific Voice Language (e.g., English, French).
	/// </summary>
	public struct VoiceLanguageData
	{
		/// <summary>
		/// The platform neutral identifier of the <see cref="None"/> instance.
		/// </summary>
		private const string _platformNeutralIdForNone = "None";

		/// <summary>
		/// A static instance containing no Voice Language.
		/// </summary>
		private static VoiceLanguageData _none;

		/// <summary>
		/// A unique identifier that is independent of the software platform being used.
		/// </summary>
		private readonly string _platformNeutralId;

		/// <summary>
		/// A Voice Language set. Useful for how the Voice Language behaves, etc. (see <see cref="IndicatorSpeechLanguage"/>).
		/// </summary>
		private readonly IVoiceSet _voiceSet;

		/// <summary>
		/// A speech language setting.
		/// </summary>
		private readonly IndicatorSpeechLanguage _indicatorSpeechLanguage;

		/// <summary>
		/// Name to be shown in UI for this <see cref="VoiceLanguageData"/>
		/// </summary>
		private string _displayName;

		/// <summary>
		/// A static instance containing no Voice Language.
		/// </summary>
		public static VoiceLanguageData None
		{
			get
			{
				// A default struct has a null id, so the first access builds the instance; the
				// check repeats harmlessly if the value is ever reset.
				if (_none.PlatformNeutralID != _platformNeutralIdForNone)
				{
					_none = new VoiceLanguageData(_platformNeutralIdForNone);
				}

				return _none;
			}
		}

		/// <summary>
		/// Constructs a new instance of a <see cref="VoiceLanguageData"/>. This constructor is used to initialize the static <see cref="None"/> property.
		/// </summary>
		/// <param name="platformNeutralID">A unique identifier that is independent of the software platform being used.</param>
		private VoiceLanguageData(string platformNeutralID)
		{
			_voiceSet = default!;
			_platformNeutralId = platformNeutralID;
			// PlatformNeutralID reads the field assigned just above, so this must come after it.
			_indicatorSpeechLanguage = new IndicatorSpeechLanguage(PlatformNeutralID);
			_displayName = null!;
		}

		/// <summary>
		/// Constructs a new instance of a <see cref="VoiceLanguageData"/>.
		/// </summary>
		/// <param name="voiceSet">A voice language instance.</param>
		public VoiceLanguageData(IVoiceSet voiceSet)
		{
			// Throws when voiceSet is null; the Language read below relies on this.
			_voiceSet = voiceSet.ThrowIfNull<IVoiceSet>(nameof(voiceSet));

			/*
			 * For languages with internal spaces or hyphens, remove those characters.
			 */
			var spokenLanguage = voiceSet.Language.Replace(" ", "");
			spokenLanguage = spokenLanguage.Replace("-", "");

			// The id reads the VoiceSet property, so _voiceSet must be assigned first; e.g. "US
			// English" with gender Female gives "USEnglish_Female".
			_platformNeutralId = FormattableString.Invariant($"{spokenLanguage}_{VoiceSet.Gender}");
			_indicatorSpeechLanguage = new IndicatorSpeechLanguage(PlatformNeutralID);
			_displayName = null!;
		}

		/// <summary>
		/// A unique identifier that is independent of the software platform being used.
		/// </summary>
		public readonly string PlatformNeutralID => _platformNeutralId;

		/// <summary>
		/// A Voice Language set. Useful for how the Voice Language behaves, etc. (see <see cref="IndicatorSpeechLanguage"/>).
		/// </summary>
		public readonly IVoiceSet VoiceSet => _voiceSet;

		/// <summary>
		/// A speech language setting.
		/// </summary>
		public readonly IndicatorSpeechLanguage IndicatorSpeechLanguage => _indicatorSpeechLanguage;

		/// <summary>
		/// Localized display name for this <see cref="VoiceLanguageData"/>
		/// </summary>
		/// <returns>A localized UI string, such as "English"</returns>
		public string DisplayName
		{
			get
			{
				if (_displayName == null)
				{
					// The name is looked up once and cached; the cache lives in this struct copy
					// only, so copies may look it up again.
					_displayName =
						NGTranslationUtils.GetMelverexString(
							FormattableString.Invariant(
								$"Adjustment_SpeechLanguage_{PlatformNeutralID}"));
				}

				return _displayName;
			}
		}

		/// <summary>
		/// Determines whether this instance of a <see cref="VoiceLanguageData"/> and a specified object are equal.
		/// </summary>
		/// <param name="obj">Another object to compare to.</param>
		/// <returns>True if obj and this instance are of the same type and represent the same value; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			VoiceLanguageData other;
			// Only another VoiceLanguageData can be equal; boxed or null objects return false.
			if (obj is VoiceLanguageData)
			{
				other = (VoiceLanguageData)obj;
			}
			else
			{
				return false;
			}

			// Equality rests solely on the id, so two voice sets yielding the same id compare
			// equal.
			return other.PlatformNeutralID == PlatformNeutralID;
		}

		/// <summary>
		/// Returns the hash code for this instance of a <see cref="VoiceLanguageData"/>.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Throws on a default-constructed instance, whose id is null.
			return PlatformNeutralID.GetHashCode();
		}

		/// <summary>
		/// Determines whether two specified instances of <see cref="VoiceLanguageData"/> are equal.
		/// </summary>
		/// <param name="left">The first value to compare.</param>
		/// <param name="right">The second value to compare.</param>
		/// <returns>
		/// True if left and right are equal; otherwise, false.
		/// </returns>
		public static bool operator ==(VoiceLanguageData left, VoiceLanguageData right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Determines whether two specified instances of <see cref="VoiceLanguageData"/> are not equal.
		/// </summary>
		/// <param name="left">The first value to compare.</param>
		/// <param name="right">The second value to compare.</param>
		/// <returns>
		/// True if left and right are not equal; otherwise, false.
		/// </returns>
		public static bool operator !=(VoiceLanguageData left, VoiceLanguageData right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Returns a string representation of this instance of <see cref="VoiceLanguageData"/>.
		/// </summary>
		/// <returns>A human-readable representation of this object.</returns>
		public override string ToString()
		{
			return DisplayName;
		}
	}
}
