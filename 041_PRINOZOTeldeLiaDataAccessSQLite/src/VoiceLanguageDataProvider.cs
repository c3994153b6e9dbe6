/*
 * Reads voice sets and voice phrases from SQLite through ExecuteQuery and ExecuteScalar, and turns
 * phrase firmware data stored as hex text into bytes. Phrase metadata comes from joined VOICE_*
 * tables. The phrase bytes are fetched separately through ExecuteVoiceCombinationQuery, using
 * voice-set details looked up for the phrase or set, and are then matched by phrase identifier.
 * Generation names from the data are parsed into VoicePhraseGeneration, rejecting unknown names
 * and the zero value. CreateProfessionalPresetNames builds device preset names from phrase texts,
 * numbering repeated names and cutting them to a UTF-8 byte limit that depends on the generation.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
	using PRINOZO.Common.Extensions.System;

	/// <summary>
	/// Data provider for the voice language indicator (in hearing instruments).
	/// </summary>
	public class VoiceLanguageDataProvider : VoiceDataSQLiteDataProviderBase, IVoiceLanguageDataProvider
	{
		/// <summary>
		/// Text used for a preset whose environment ID equals DisabledId, or whose phrase text
		/// lookup returns null.
		/// </summary>
		private const string Disabled = "Disabled";

		/// <summary>
		/// An environment with this ID is named Disabled without querying its phrase text.
		/// </summary>
		private const int DisabledId = 11;

		/// <summary>
		/// Gets Available Voice Language Packs.
		/// </summary>
		public IEnumerable<IVoiceSet> GetAvailableVoiceSets(VoicePhraseGeneration voicePhraseGeneration)
		{
			// Matches the generation by its enum name against VOICE_SET_PLATFORM_GENERATION.NAME,
			// so only sets of that generation come back.
			var voiceLanguageDataProviderResult = this.ExecuteQuery<SQLiteVoiceSet>(
			@"SELECT
				VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER AS VoiceSetId,
					VOICE_LANGUAGE.NAME AS Language,
					VOICE_GENDER.NAME AS Gender
				FROM VOICE_SET
					INNER JOIN VOICE_LANGUAGE ON VOICE_SET.VOICE_LANGUAGE_ID = VOICE_LANGUAGE.ID
					INNER JOIN VOICE_GENDER ON VOICE_SET.VOICE_GENDER_ID = VOICE_GENDER.ID
					INNER JOIN VOICE_SET_PLATFORM_GENERATION ON VOICE_SET.VOICE_SET_PLATFORM_GENERATION_ID = VOICE_SET_PLATFORM_GENERATION.ID
				WHERE VOICE_SET_PLATFORM_GENERATION.NAME = ?",
					voicePhraseGeneration.ToString());
			// Select is deferred, so VoiceSet objects are rebuilt on each enumeration of the
			// result. Each one receives a delegate that loads its phrases through
			// GetVoicePhraseList, not the loaded list itself.
			return voiceLanguageDataProviderResult.Select(x => new VoiceSet(x.VoiceSetId, x.Language, () => this.GetVoicePhraseList(x.VoiceSetId), x.Gender, voicePhraseGeneration));
		}

		/// <summary>
		/// Gets Phrase data.
		/// </summary>
		public IVoicePhrase GetPhraseData(string masterVoicePhrase, int voiceSetId)
		{
			// Finds the storage phrase identifier for the master phrase name within the given
			// voice set, then hands it to the identifier-based overload.
			var query = this.ExecuteScalar<int>(
			@"SELECT
					VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER
				FROM VOICE_SET
					INNER JOIN VOICE_PHRASE_VOICE_SET ON VOICE_SET.ID = VOICE_PHRASE_VOICE_SET.VOICE_SET_ID
					INNER JOIN VOICE_PHRASE ON VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID = VOICE_PHRASE.ID
					INNER JOIN VOICE_PHRASE_MASTER ON VOICE_PHRASE_MASTER.ID = VOICE_PHRASE.VOICE_PHRASE_MASTER_ID
				WHERE VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER = ?
					AND VOICE_PHRASE_MASTER.NAME = ?",
				voiceSetId,
				masterVoicePhrase);
			return this.GetPhraseData(query);
		}

		/// <summary>
		/// Gets Phrase data.
		/// </summary>
		public IVoicePhrase GetPhraseData(int voicePhraseId)
		{
			var queryResults = this.ExecuteQuery<SQLitePhraseData>(
			@"SELECT
					VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER AS PhraseId,
					VOICE_PHRASE.DATA_SIZE_IN_BYTES AS PhraseDataSizeInBytes,
					VOICE_PHRASE_VOICE_SET.VOICE_SET_INDEX AS PhraseIndex,
					VOICE_PHRASE_MASTER.VOICE_PHRASE_TYPE_ID AS PhraseTypeId,
					VOICE_SET_PLATFORM_GENERATION.NAME AS GenerationName
				FROM VOICE_SET
					INNER JOIN VOICE_PHRASE_VOICE_SET ON VOICE_SET.ID = VOICE_PHRASE_VOICE_SET.VOICE_SET_ID
					INNER JOIN VOICE_PHRASE ON VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID = VOICE_PHRASE.ID
					INNER JOIN VOICE_PHRASE_MASTER ON VOICE_PHRASE_MASTER.ID = VOICE_PHRASE.VOICE_PHRASE_MASTER_ID
					INNER JOIN VOICE_SET_PLATFORM_GENERATION ON VOICE_SET.VOICE_SET_PLATFORM_GENERATION_ID = VOICE_SET_PLATFORM_GENERATION.ID
				WHERE VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER = ?
				",
				voicePhraseId);
			// No row for the identifier returns null before any voice-set details or bytes are
			// fetched.
			if (!queryResults.Any())
			{
				return null;
			}

			// A phrase linked to several voice sets yields one row per link; only the first row is
			// used, so PhraseIndex comes from that row's set.
			var voicePhraseArray = queryResults.First();

			var voiceSetDetails = GetVoiceSetDetailsForCombinationQueryFromVoicePhraseId(voicePhraseId);

			// Fetches only this phrase's hex data. The dictionary index below throws
			// KeyNotFoundException if the combination query returned no row for it.
			var phraseByteList = FetchPhraseBytes(voiceSetDetails, voicePhraseArray.PhraseId);

			return new VoicePhrase(
							voicePhraseArray.PhraseId,
							HexToByteUsingByteManipulation(phraseByteList[voicePhraseArray.PhraseId]),
							voicePhraseArray.PhraseDataSizeInBytes,
							voicePhraseArray.PhraseIndex,
							voicePhraseArray.PhraseTypeId,
							ToVoicePhraseGeneration(voicePhraseArray.GenerationName));
		}

		/// <summary>
		/// Gets Current voice set.
		/// </summary>
		public IVoiceSet GetCurrentVoiceSet(int voiceSetId)
		{
			var name = this.GetVoicePhraseListAndVoiceSetNamesFromCombinationQuery(voiceSetId);

			// All three names being null is taken as an unknown voice set and yields null instead
			// of a VoiceSet.
			if (name.phraseListDisplayName == null && name.languageName == null && name.generationName == null)
			{
				return null;
			}

			return new VoiceSet(voiceSetId, name.languageName, () => this.GetVoicePhraseList(voiceSetId), name.phraseListDisplayName, ToVoicePhraseGeneration(name.generationName));
		}

		/// <summary>
		/// Gets Voice Phrases for given Set.
		/// </summary>
		/// <param name="voiceSet">Voice Set.</param>
		/// <returns>Returns Voice Phrases.</returns>
		[Obsolete("This method is deprecated. Use GetVoicePhraseList(int voiceSetId) instead.", true)]
		public IEnumerable<IVoicePhrase> GetVoiceSetPhraseData(IVoiceSet voiceSet)
		{
			// Calls fail to compile because of the error-level Obsolete attribute, and anything
			// that still reaches this method throws.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the list of voice phrases.
		/// </summary>
		public IReadOnlyList<IVoicePhrase> GetVoicePhraseList(int voiceSetId)
		{
			var phraseData = this.ExecuteQuery<SQLitePhraseData>(
			@"SELECT
					VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER AS PhraseId,
					VOICE_PHRASE.DATA_SIZE_IN_BYTES AS PhraseDataSizeInBytes,
					VOICE_PHRASE_VOICE_SET.VOICE_SET_INDEX AS PhraseIndex,
					VOICE_PHRASE_MASTER.VOICE_PHRASE_TYPE_ID AS PhraseTypeId,
					VOICE_SET_PLATFORM_GENERATION.NAME AS GenerationName
				FROM VOICE_SET
					INNER JOIN VOICE_PHRASE_VOICE_SET ON VOICE_PHRASE_VOICE_SET.VOICE_SET_ID = VOICE_SET.ID
					INNER JOIN VOICE_PHRASE ON VOICE_PHRASE.ID = VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID
					INNER JOIN VOICE_PHRASE_MASTER ON VOICE_PHRASE_MASTER.ID = VOICE_PHRASE.VOICE_PHRASE_MASTER_ID
					INNER JOIN VOICE_SET_PLATFORM_GENERATION ON VOICE_SET_PLATFORM_GENERATION.ID = VOICE_SET.VOICE_SET_PLATFORM_GENERATION_ID
				WHERE VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER =?
				",
				voiceSetId);
			
			// An empty set returns an empty list and skips both the voice-set details lookup and
			// the bytes query.
			if (!phraseData.Any())
			{
				return new List<IVoicePhrase>();
			}

			var voiceSetDetails = GetVoiceSetDetailsForCombinationQueryFromVoiceSetId(voiceSetId);

			// Passing null fetches the hex data of every phrase in one query instead of one query
			// per phrase. Each PhraseId in phraseData must be among the results, or the lookup
			// below throws.
			var phraseByteList = this.FetchPhraseBytes(voiceSetDetails, null);

			return phraseData.Select(x => new VoicePhrase(
						x.PhraseId,
						HexToByteUsingByteManipulation(phraseByteList[x.PhraseId]),
						x.PhraseDataSizeInBytes,
						x.PhraseIndex,
						x.PhraseTypeId,
						ToVoicePhraseGeneration(x.GenerationName))).ToList();
		}

		/// <summary>
		/// Returns hex text keyed by phrase identifier, passing the three voiceSetDetails strings
		/// in order to ExecuteVoiceCombinationQuery. ToDictionary throws on a duplicate PhraseId.
		/// </summary>
		private Dictionary<int, string> FetchPhraseBytes(ValueTuple<string, string, string> voiceSetDetails, int? aidStoragePhraseIdToFetchOrNullForAll)
		{
			string selectPhraseQuery =
				@"SELECT AID_STORAGE_VOICE_PHRASE_IDENTIFIER AS PhraseId,
						FIRMWARE_DATA AS PhraseDataAsByteArray
					FROM VOICE_PHRASE
				";

			if (aidStoragePhraseIdToFetchOrNullForAll != null)
			{
				// The id is appended as a literal, not as a ? parameter; for example, 42 gives
				// WHERE AID_STORAGE_VOICE_PHRASE_IDENTIFIER = 42.
				selectPhraseQuery += " WHERE AID_STORAGE_VOICE_PHRASE_IDENTIFIER = " + aidStoragePhraseIdToFetchOrNullForAll;
			}

			return this.ExecuteVoiceCombinationQuery<PhraseDataBytes>(
				voiceSetDetails.Item1,
				voiceSetDetails.Item2,
				voiceSetDetails.Item3,
				selectPhraseQuery).ToDictionary(x => x.PhraseId, x => x.PhraseData);
			}

		/// <summary>
		/// Gets voice phrase text.
		/// </summary>
		public string GetVoicePhraseText(int voicePhraseId)
		{
			return this.ExecuteScalar<string>(
			@"SELECT VOICE_PHRASE.NAME AS PhraseText
					FROM VOICE_PHRASE
					WHERE VOICE_PHRASE.AID_STORAGE_VOICE_PHRASE_IDENTIFIER=?",
				voicePhraseId);
		}

		/// <summary>
		/// Gets voice phrase text.
		/// </summary>
		public string GetVoicePhraseAsEnglishMaleText(int voicePhraseId, VoicePhraseGeneration voicePhraseGeneration)
		{
			// Selects the voice set with language ID 826 and gender ID 51 for the requested
			// generation, comparing the enum's integer value with the ID column.
			var voiceSetId = this.ExecuteScalar<int>(
			@"
										SELECT AID_STORAGE_VOICE_SET_IDENTIFIER
										FROM VOICE_SET
										WHERE VOICE_LANGUAGE_ID = 826
										AND VOICE_GENDER_ID = 51
										AND VOICE_SET_PLATFORM_GENERATION_ID = ?
										",
			(int)voicePhraseGeneration);
			
			// Returns the name of the phrase that shares this phrase's VOICE_PHRASE_MASTER_ID
			// within that voice set.
			return this.ExecuteScalar<string>(
			@"select VP_English.NAME
				from VOICE_PHRASE VP
					 INNER JOIN VOICE_PHRASE VP_English on VP.VOICE_PHRASE_MASTER_ID = VP_English.VOICE_PHRASE_MASTER_ID
					 INNER JOIN VOICE_PHRASE_VOICE_SET ON VP_English.ID = VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID
					 INNER JOIN VOICE_SET ON VOICE_SET.ID = VOICE_PHRASE_VOICE_SET.VOICE_SET_ID
				where VP.AID_STORAGE_VOICE_PHRASE_IDENTIFIER = ?
				AND VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER = ?",
				voicePhraseId,
				voiceSetId);
		}

		/// <summary>
		/// This function fills the Professional Preset Name for FT2.
		/// The name used on the device needs to exactly match between generations.
		/// For example, the name needs to be "Bathroom (2)" , not "2 Bathroom", or "Bathroom 2".
		/// </summary>
		public IList<string> CreateProfessionalPresetNames(int[] voicePhraseIds, int[] environmentIds)
		{
			// Zero means no generation is known yet. It is replaced by the generation of the first
			// phrase for which GetPhraseData finds data.
			VoicePhraseGeneration voicePhraseGeneration = 0;

			var environments = new List<string>(voicePhraseIds.Count());
			// environmentIds is indexed in step with voicePhraseIds, so it must be at least as
			// long.
			for (var index = 0; index < voicePhraseIds.Count(); index++)
			{
				var environmentText = environmentIds[index] == DisabledId ? Disabled : this.GetVoicePhraseText(voicePhraseIds[index]);
				if (environmentText == null)
				{
					environmentText = Disabled;
				}

				environments.Add(environmentText);

				if (voicePhraseGeneration == 0)
				{
					// See if we can get the phraseData, and capture the PhraseGeneration.
					var phrase = this.GetPhraseData(voicePhraseIds[index]);
					if (phrase != null)
					{
						voicePhraseGeneration = phrase.PhraseGeneration;
					}
				}
			}

			var presetNames = new List<string>(4);

			var nameCount = new Dictionary<string, int>(4);
			var columnIndex = 1;
			foreach (var environment in environments)
			{
				// Counts are keyed on the untrimmed text, so the n-th occurrence of a name gets
				// count n.
				if (nameCount.ContainsKey(environment))
				{
					nameCount[environment]++;
				}
				else
				{
					nameCount.Add(environment, 1);
				}

				int max;
				
				// StageTwo allows 19 bytes and other generations 20. A repeated name gets two
				// fewer bytes, which leaves room for the space and a one-digit count.
				if(voicePhraseGeneration == VoicePhraseGeneration.StageTwo)
				{
					max = (nameCount[environment] > 1) ? 17 : 19;
				}
				else
				{
					max = (nameCount[environment] > 1) ? 18 : 20;
				}
				var environmentToUse = environment.Trim().TruncateToMaxBytes(max, System.Text.Encoding.UTF8);

				// The first occurrence keeps its plain name and later ones get a space and their
				// count, so Bathroom, Bathroom, Kitchen gives "Bathroom", "Bathroom 2", "Kitchen".
				if (nameCount[environment] > 1)
				{
					presetNames.Add(FormattableString.Invariant($"{environmentToUse} {nameCount[environment]}"));
				}
				else
				{
					presetNames.Add(environmentToUse);
				}
				
				columnIndex++;
			}
			return presetNames;
		}

		private static VoicePhraseGeneration ToVoicePhraseGeneration(string exportGenerationName)
		{
			// Parsing ignores case. A null or unknown name fails TryParse and throws below.
			if (Enum.TryParse(exportGenerationName, true, out VoicePhraseGeneration getVoicePhraseGeneration))
			{
				// Zero parses but is refused, so a returned generation is never the zero value
				// that CreateProfessionalPresetNames treats as not yet known.
				if (getVoicePhraseGeneration == 0)
				{
					throw new DataException("The VoicePhraseGeneration of '" + exportGenerationName + "' is not allowed.  Check the Melverex data.");
				}

				return getVoicePhraseGeneration;
			}

			throw new DataException("The VoicePhraseGeneration of '" + exportGenerationName + "' is not found in the Enum.");
		}

		/// <summary>
		/// Decodes two hex characters per byte using arithmetic instead of a table. With an odd
		/// length, the last character is ignored.
		/// </summary>
		private static byte[] HexToByteUsingByteManipulation(string s)
		{
			// https://stackoverflow.com/questions/18344246/converting-hex-to-bytes-to-text-in-c-sharp
			byte[] resultByteAry = new byte[s.Length / 2];
			for (int i = 0; i < resultByteAry.Length; i++)
			{
				// Subtracting 'A' leaves 0 to 5 for A-F and a negative value for digits. Adding
				// 10, plus 7 only when negative (the sign bit shifted down and masked to 7), gives
				// the nibble. For example, '3': 51-65=-14, then -14+10+7=3; 'C': 2+10=12.
				var nibble0 = (s[i * 2]) - 'A';
				nibble0 = nibble0 + 10 + ((nibble0 >> 31) & 7);
				var nibble1 = (s[(i * 2) + 1]) - 'A';
				// The low nibble is masked to four bits, while extra high-nibble bits are dropped
				// by the byte cast; "3C" gives (3<<4)|12 = 60.
				nibble1 = (nibble1 + 10 + ((nibble1 >> 31) & 7)) & 0xf;
				resultByteAry[i] = (byte)(nibble1 | (nibble0 << 4));
			}

			return resultByteAry;
		}
	}
}
