/*
 * Reads voice-phrase details for indicator speech from a SQLite voice data store. It also holds
 * fixed rules for choosing an environment's default indicator phrase and for the phrases each
 * language leaves out. The query methods pass their arguments as positional ? parameters to the
 * base class's ExecuteQuery, and each column alias matches a property name on the result type. The
 * optional catalog id only affects the choice of default phrase. The phrase-bytes flag, together
 * with a file check on the base's connection path, decides whether the speech data file can be
 * used.
 */
using System.Linq;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class IndicatorSpeechLanguageDataProvider : VoiceDataSQLiteDataProviderBase, IIndicatorSpeechLanguageDataProvider
	{
		private readonly IDirectoryService _directoryService;
		private readonly bool _supportReadingOrModifyingPhraseBytes;
		/// <summary>
		/// A null catalog id turns off every catalog-specific rule in
		/// GetDefaultPhraseForEnvironment.
		/// </summary>
		private int? _catalogId = null;

		public IndicatorSpeechLanguageDataProvider(int? catalogId, IDirectoryService directoryService, bool canReadOrModifyPhraseBytes = true)
		{
			_catalogId = catalogId;
			_directoryService = directoryService.ThrowIfNull("directoryService");
			_supportReadingOrModifyingPhraseBytes = canReadOrModifyPhraseBytes;
		}

		public bool SpeechDataFileExistsAndCanReadOrWriteAidPhrases()
		{
			// Both conditions must hold, and && checks the flag first, so a provider built with
			// canReadOrModifyPhraseBytes false never calls the directory service.
			return _supportReadingOrModifyingPhraseBytes && _directoryService.FileExists(this.VoiceDataConnectionProvider.Path);
		}

		public ISet<VoicePhraseType> GetPhraseTypes(int voiceSetId)
		{
			// The filter is on the set's storage identifier column, not VOICE_SET.ID, so
			// voiceSetId must be that storage identifier.
			const string Query = @"SELECT
					VOICE_PHRASE_TYPE.NAME AS PhraseType
				FROM VOICE_SET
					INNER JOIN VOICE_PHRASE_TYPE ON VOICE_PHRASE_TYPE.ID = VOICE_PHRASE_MASTER.VOICE_PHRASE_TYPE_ID
					INNER JOIN VOICE_PHRASE_MASTER ON VOICE_PHRASE.VOICE_PHRASE_MASTER_ID = VOICE_PHRASE_MASTER.ID
					INNER JOIN VOICE_PHRASE ON VOICE_PHRASE.ID = VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID
					INNER JOIN VOICE_PHRASE_VOICE_SET ON VOICE_PHRASE_VOICE_SET.VOICE_SET_ID = VOICE_SET.ID
				WHERE VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER=?";

			// Many phrases share one type, so the HashSet collapses the repeats into distinct
			// types; a voice set with no rows gives an empty set.
			return new HashSet<VoicePhraseType>(this
				.ExecuteQuery<SQLiteVoicePhraseTypeData>(Query, voiceSetId)
				.Select(x => x.PhraseType));
		}

		public VoicePhraseData GetVoicePhraseData(int phraseId)
		{
			// phraseId is also matched against the storage identifier. PhraseText here comes from
			// the master name, not from VOICE_PHRASE.NAME.
			const string query = @"SELECT
					VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER AS PhraseId,
					VOICE_PHRASE_MASTER.NAME AS PhraseText,
					VOICE_PHRASE.DATA_SIZE_IN_BYTES AS SizeInBytes,
					VOICE_PHRASE.VOICE_PHRASE_MASTER_ID AS MasterId
				FROM VOICE_PHRASE
					INNER JOIN VOICE_PHRASE_MASTER ON VOICE_PHRASE.VOICE_PHRASE_MASTER_ID = VOICE_PHRASE_MASTER.ID
				WHERE VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER=?";

			// If nothing matches, the result is the default of VoicePhraseData rather than an
			// exception.
			return this.ExecuteQuery<VoicePhraseData>(query, phraseId)
				.FirstOrDefault();
		}

		public VoicePhraseData GetVoicePhraseDataForMasterNameAndVoiceSetId(string masterVoicePhrase, int voiceSetId)
		{
			// Unlike GetVoicePhraseData, PhraseText here is the phrase's own name, while the row
			// is picked by its master name within one voice set.
			const string query = @"SELECT
					VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER AS PhraseId,
					VOICE_PHRASE.NAME AS PhraseText,
					VOICE_PHRASE.DATA_SIZE_IN_BYTES AS SizeInBytes,
					VOICE_PHRASE.VOICE_PHRASE_MASTER_ID AS MasterId
				FROM VOICE_PHRASE
					INNER JOIN VOICE_PHRASE_VOICE_SET ON VOICE_PHRASE.ID = VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID
					INNER JOIN VOICE_PHRASE_MASTER ON VOICE_PHRASE.VOICE_PHRASE_MASTER_ID = VOICE_PHRASE_MASTER.ID
					INNER JOIN VOICE_SET ON VOICE_SET.ID = VOICE_PHRASE_VOICE_SET.VOICE_SET_ID
				WHERE VOICE_PHRASE_MASTER.NAME= ?
					AND VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER = ?";

			// The arguments are bound in order: the master name to the first ?, then voiceSetId to
			// the second.
			return this.ExecuteQuery<VoicePhraseData>(query, masterVoicePhrase, voiceSetId)
				.FirstOrDefault();
		}

		public IndicatorPhrase GetDefaultPhraseForEnvironment(EnvironmentName environment, bool isPiccolo, int presetIndex)
		{
			// The catalog rule runs before any environment mapping, so it overrides it. && binds
			// tighter than ||, so either clause needs catalog 102. For example, catalog 102 with
			// presetIndex 0 and environment Crowd returns Home, not Crowd.
			if(_catalogId.HasValue)
			{
				// Catalog 102 - Home is the default for preset 1
				if(_catalogId.Value == 102 && presetIndex == 0 ||
					_catalogId.Value == 102 && environment.IsDisabledEnvironment)
				{
					return IndicatorPhrase.Home;
				}
			}

			// The telephone check comes before every equality check, so a telephone-related
			// environment returns Telephone whatever else it matches below.
			if(environment.IsTelephoneRelatedEnvironment)
			{
				return IndicatorPhrase.Telephone;
			}

			if(environment == EnvironmentName.SmallGroup)
			{
				return IndicatorPhrase.Meeting;
			}

			if(environment == EnvironmentName.Crowd)
			{
				return IndicatorPhrase.Crowd;
			}

			if(environment == EnvironmentName.Restaurant)
			{
				return IndicatorPhrase.Restaurant;
			}

			if(environment == EnvironmentName.Traffic)
			{
				return IndicatorPhrase.Car;
			}

			if(environment == EnvironmentName.Theatre)
			{
				return IndicatorPhrase.Auditorium;
			}

			if(environment == EnvironmentName.Music)
			{
				return IndicatorPhrase.Music;
			}

			if(environment == EnvironmentName.Television)
			{
				return IndicatorPhrase.Television;
			}

			if(environment == EnvironmentName.Outdoors)
			{
				return IndicatorPhrase.Outdoors;
			}

			if(environment == EnvironmentName.Tinnitus)
			{
				return IndicatorPhrase.Tinnitus;
			}

			if(environment == EnvironmentName.Mute)
			{
				return IndicatorPhrase.Mute;
			}

			if(environment == EnvironmentName.TelecoilLoop)
			{
				return IndicatorPhrase.Loop;
			}

			if(environment == EnvironmentName.Streaming)
			{
				return IndicatorPhrase.Streaming;
			}

			// isPiccolo is only consulted when no environment above matched. An unlisted
			// environment gives Personal when it is true and Normal when it is false.
			if(isPiccolo)
			{
				return IndicatorPhrase.Personal;
			}

			return IndicatorPhrase.Normal;
		}

		/// <summary>
		/// Returns true only for the fourteen phrases listed; any other value, including Home and
		/// Tinnitus, gives false.
		/// </summary>
		public bool IsDefaultPhrase(IndicatorPhrase phrase)
		{
			return phrase == IndicatorPhrase.Telephone ||
					phrase == IndicatorPhrase.Meeting ||
					phrase == IndicatorPhrase.Crowd ||
					phrase == IndicatorPhrase.Restaurant ||
					phrase == IndicatorPhrase.Car ||
					phrase == IndicatorPhrase.Auditorium ||
					phrase == IndicatorPhrase.Music ||
					phrase == IndicatorPhrase.Television ||
					phrase == IndicatorPhrase.Outdoors ||
					phrase == IndicatorPhrase.Mute ||
					phrase == IndicatorPhrase.Loop ||
					phrase == IndicatorPhrase.Streaming ||
					phrase == IndicatorPhrase.Personal ||
					phrase == IndicatorPhrase.Normal;
		}

		/// <summary>
		/// The female and male voices of a language always share the same exclusions. Each call
		/// returns a new array, so callers may keep or change it without affecting later calls.
		/// </summary>
		public IReadOnlyList<IndicatorPhrase> GetExcludedPhrasesForLanguage(IndicatorSpeechLanguage language)
		{
			if(language == IndicatorSpeechLanguage.ArabicFemale ||
				language == IndicatorSpeechLanguage.ArabicMale)
			{
				return new[] { IndicatorPhrase.Home };
			}

			if(language == IndicatorSpeechLanguage.DutchFemale ||
				language == IndicatorSpeechLanguage.DutchMale)
			{
				return new[] { IndicatorPhrase.Master, IndicatorPhrase.Worship };
			}

			if(language == IndicatorSpeechLanguage.HindiFemale ||
				language == IndicatorSpeechLanguage.HindiMale)
			{
				return new[] { IndicatorPhrase.Tinnitus };
			}

			if(language == IndicatorSpeechLanguage.JapaneseFemale ||
				language == IndicatorSpeechLanguage.JapaneseMale)
			{
				return new[] { IndicatorPhrase.Everyday, IndicatorPhrase.Worship };
			}

			if(language == IndicatorSpeechLanguage.PolishFemale ||
				language == IndicatorSpeechLanguage.PolishMale)
			{
				return new[] { IndicatorPhrase.Mobile };
			}

			if(language == IndicatorSpeechLanguage.ThaiFemale || language == IndicatorSpeechLanguage.ThaiMale)
			{
				return new[] { IndicatorPhrase.Tinnitus };
			}

			if(language == IndicatorSpeechLanguage.TurkishFemale ||
				language == IndicatorSpeechLanguage.TurkishMale)
			{
				return new[] { IndicatorPhrase.Train };
			}

			// Languages with no rule get an empty array rather than null, so callers can loop over
			// the result without checking it.
			return new IndicatorPhrase[0];
		}

		/// <summary>
		/// This is the result shape for GetPhraseTypes; its single property matches the query's
		/// PhraseType alias.
		/// </summary>
		private class SQLiteVoicePhraseTypeData
		{
			public VoicePhraseType PhraseType { get; set; }
		}
	}
}
