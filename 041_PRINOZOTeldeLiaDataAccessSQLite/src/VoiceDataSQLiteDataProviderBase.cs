/*
 * Base class for voice data readers that runs SQL either against the master voice database or
 * against the database file for one language, gender and generation. Every helper passes a
 * connection getter, the query text with its positional arguments, and a row or scalar reader to
 * the inherited Execute. The lookup helpers read a voice set's or voice phrase's language, gender
 * and generation names from the master database, which a caller can then feed to the combination
 * methods.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public abstract class VoiceDataSQLiteDataProviderBase : MelverexSQLiteDataProviderBaseBase
	{
		[NeedsDependency]
		private readonly IVoiceDataSQLiteConnectionProvider _connectionProvider;

		protected IVoiceDataSQLiteConnectionProvider VoiceDataConnectionProvider => _connectionProvider;

		/// <summary>
		/// Both master-database helpers pass the GetConnection method group, so the connection
		/// comes from the injected provider's lazily opened master file.
		/// </summary>
		protected ICollection<T> ExecuteQuery<T>(string query, params object[] args) where T : new()
		=> Execute(
			VoiceDataConnectionProvider.GetConnection,
			query,
			(ISQLiteCommand command) => command.ExecuteQuery<T>(),
			args); 

		protected T ExecuteScalar<T>(string query, params object[] args) => Execute(
			VoiceDataConnectionProvider.GetConnection,
			query,
			(ISQLiteCommand command) => command.ExecuteScalar<T>(), args);

		/// <summary>
		/// The getter captures the three names; calling it may download the matching file, and a
		/// missing file that cannot be fetched raises FileNotFoundException from the provider.
		/// </summary>
		protected ICollection<T> ExecuteVoiceCombinationQuery<T>(string language, string gender, string generation, string query, params object[] args) where T : new() {
			Func <ISQLiteConnection> getConnection = () => {
				return _connectionProvider.GetConnectionSingleLanguageGenderGeneration(language, gender, generation);
			};
			return Execute(
				getConnection,
				query,
				(ISQLiteCommand command) => command.ExecuteQuery<T>(),
				args);
		}
		
		protected T ExecuteVoiceCombinationScalar<T>(string language, string gender, string generation, string query, params object[] args) {
			Func<ISQLiteConnection> getConnection = () => {
				return _connectionProvider.GetConnectionSingleLanguageGenderGeneration(language, gender, generation);
			};
			return Execute(
				getConnection,
				query,
				(ISQLiteCommand command) => command.ExecuteScalar<T>(), args);
		}

		/// <summary>
		/// Maps rows onto SQLiteVoiceSet; with no match all three parts are null, otherwise the
		/// first row is used. For example, id 5 with one row whose names are en, female and g2
		/// returns (en, female, g2).
		/// </summary>
		protected (string language, string gender, string generation) GetVoiceSetDetailsForCombinationQueryFromVoiceSetId(int voiceSetId) {
			var query = @"SELECT
				VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER AS VoiceSetId,
					VOICE_LANGUAGE.NAME AS Language,
					VOICE_GENDER.NAME AS Gender,
					VOICE_SET_PLATFORM_GENERATION.NAME AS GenerationName
				FROM VOICE_SET
					INNER JOIN VOICE_LANGUAGE ON VOICE_SET.VOICE_LANGUAGE_ID = VOICE_LANGUAGE.ID
					INNER JOIN VOICE_GENDER ON VOICE_SET.VOICE_GENDER_ID = VOICE_GENDER.ID
					INNER JOIN VOICE_SET_PLATFORM_GENERATION ON VOICE_SET.VOICE_SET_PLATFORM_GENERATION_ID = VOICE_SET_PLATFORM_GENERATION.ID
				WHERE VOICE_SET.AID_STORAGE_VOICE_SET_IDENTIFIER = ?";
			var results = ExecuteQuery<SQLiteVoiceSet>(query, voiceSetId);
			if (results.Count == 0) {
				return (language: default, gender: default, generation: default);
			} else {
				var first = results.First();
				return (language: first.Language, gender: first.Gender, generation: first.GenerationName);
			}
		}

		/// <summary>
		/// The names a voice set is shown with: its voice (gender), language and generation; all
		/// null when no voice set matches.
		/// </summary>
		protected (string phraseListDisplayName, string languageName, string generationName) GetVoicePhraseListAndVoiceSetNamesFromCombinationQuery(int voiceSetId) {
			var details = GetVoiceSetDetailsForCombinationQueryFromVoiceSetId(voiceSetId);
			// Returned positionally, so gender fills the first slot and language the second.
			return (details.gender, details.language, details.generation);
		}

		/// <summary>
		/// A phrase can be joined to several voice sets through VOICE_PHRASE_VOICE_SET; only the
		/// first returned row is used, and the query has no ORDER BY to fix which one that is.
		/// </summary>
		protected (string language, string gender, string generation) GetVoiceSetDetailsForCombinationQueryFromVoicePhraseId(int voicePhraseId) {
			var query = @"        
					SELECT 
						VOICE_LANGUAGE.NAME AS Language,
						VOICE_GENDER.NAME AS Gender,
						VOICE_SET_PLATFORM_GENERATION.NAME AS GenerationName
					FROM VOICE_PHRASE
						INNER JOIN VOICE_PHRASE_VOICE_SET ON VOICE_PHRASE_VOICE_SET.VOICE_PHRASE_ID = VOICE_PHRASE.ID  
						INNER JOIN VOICE_SET ON VOICE_PHRASE_VOICE_SET.VOICE_SET_ID = VOICE_SET.ID
						INNER JOIN VOICE_LANGUAGE ON VOICE_SET.VOICE_LANGUAGE_ID = VOICE_LANGUAGE.ID
						INNER JOIN VOICE_GENDER ON VOICE_SET.VOICE_GENDER_ID = VOICE_GENDER.ID
						INNER JOIN VOICE_SET_PLATFORM_GENERATION ON VOICE_SET.VOICE_SET_PLATFORM_GENERATION_ID = VOICE_SET_PLATFORM_GENERATION.ID
					WHERE AID_STORAGE_VOICE_PHRASE_IDENTIFIER = ?
				";
			var results = ExecuteQuery<SQLiteVoiceSet>(query, voicePhraseId);
			if (results.Count == 0) {
				return (language: default, gender: default, generation: default);
			} else {
				var first = results.First();
				return (language: first.Language, gender: first.Gender, generation: first.GenerationName);
			}
		}
	}
}
