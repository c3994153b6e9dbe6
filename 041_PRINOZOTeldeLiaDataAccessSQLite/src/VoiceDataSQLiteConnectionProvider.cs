/*
 * Supplies SQLite connections to the voice data databases: one master export file under the common
 * data folder, opened lazily and reused, and separate files per language, gender and generation
 * that are located on each request and downloaded when absent. Directory access, connection
 * creation and HTTP can be injected through the constructor and fall back to shared defaults when
 * null. As a repository provider it registers itself for the voice data interface and hands out
 * this same instance for every binding context.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using System;
using System.IO;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public class VoiceDataSQLiteConnectionProvider : RepositoryProvider, IVoiceDataSQLiteConnectionProvider
	{
		[NeedsDependency]
		private readonly ICommonDataPath _commonDataPath;

		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		private readonly IDirectoryService _directoryServices;

		private readonly Func<string, ISQLiteConnectionProvider> _connectionProviderFactory;

		private readonly IHttpClientFactory _httpClientFactory;

		private ISQLiteConnectionProvider _connectionProvider;

		private string _path;

		/// <summary>
		/// Each null argument is replaced by a default; the default factory builds a
		/// SQLiteConnectionProvider for the given path with its second argument set to true.
		/// </summary>
		public VoiceDataSQLiteConnectionProvider(IDirectoryService directoryService = null, Func<string, ISQLiteConnectionProvider> connectionProviderFactory = null, IHttpClientFactory httpClientFactory = null)
		{
			_directoryServices = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
			_connectionProviderFactory = connectionProviderFactory ?? (path => new SQLiteConnectionProvider(path, true));
			_httpClientFactory = httpClientFactory ?? HttpClientFactory.Common;
		}

		private ISQLiteConnectionProvider ConnectionProvider
		{
			get
			{
				// Created once on first use; the file check runs only until that succeeds, so a
				// missing master file throws on every call until the file appears.
				if (_connectionProvider == null)
				{
					if (!_directoryServices.FileExists(Path))
					{
						throw new FileNotFoundException($"Could not find Melverex Voice db file at location: {Path}");
					}
					_connectionProvider = _connectionProviderFactory(Path);
				}
				return _connectionProvider;
			}
		}

		/// <summary>
		/// Computed on first read and kept; the common data path is not read again afterwards.
		/// </summary>
		public string Path => _path ??= _directoryServices.CombinePath(_commonDataPath.GetCommonDataPath(), "ZenrovioProductData", "VoiceDataMasterMelverexExport.db");

		public ISQLiteConnection GetConnection() => ConnectionProvider.GetConnection();

		/// <summary>
		/// Builds the file name from the three parts as given, for example "en", "female", "g2"
		/// gives VoiceData_en_female_g2_MelverexExport.db under the VoiceData folder.
		/// </summary>
		public ISQLiteConnection GetConnectionSingleLanguageGenderGeneration(string language, string gender, string generation)
		{
			var file = $"VoiceData_{language}_{gender}_{generation}_MelverexExport.db";
			var filePath = _directoryServices.CombinePath(_commonDataPath.GetCommonDataPath(), "ZenrovioProductData", "VoiceData", file);
			// A new connection provider is built from the located path on every call, unlike the
			// master database, whose provider is reused.
			var existingFilePath = LocateVoiceFileAndDownloadIfNeeded(file, filePath);
			return _connectionProviderFactory(existingFilePath).GetConnection();
		}

		/// <summary>
		/// Static, so downloads are serialized across all instances, and a second caller asking for
		/// the same missing file waits and then rechecks, finding it present if the first download
		/// worked.
		/// </summary>
		private static object _downloadLock = new object{};

		private string LocateVoiceFileAndDownloadIfNeeded(string file, string filePath)
		{
			lock (_downloadLock)
			{
				if (!_directoryServices.FileExists(filePath, out var existingFilePath))
				{
					var url = $"https://softwaredownload.example/VoiceData/2.0/{file}";
					_logger.Info("Melverex Voice db file at " + filePath + " not found.  Downloading from CDN: " + url);

					// Any failure while creating the folder or downloading is only logged; the
					// existence check after it decides whether the call fails.
					try
					{
						var directory = System.IO.Path.GetDirectoryName(filePath);
						if (!_directoryServices.DirectoryExists(directory))
						{
							_directoryServices.CreateDirectory(directory, false);
						}

						HttpClientFactoryExtensions.DownloadFileAsync(_httpClientFactory, url, filePath, _directoryServices).AwaitSynchronously();
					}
					catch (Exception e)
					{
						_logger.Error("Silent error downloading VoiceFile from CDN.", e);
					}

					if (!_directoryServices.FileExists(filePath, out existingFilePath))
					{
						throw new FileNotFoundException($"Could not find Melverex Voice db file at location {filePath} and could not download it from CDN.");
					}
				}

				return existingFilePath;
			}
		}

		public override bool IsComponentSupportedFor(RepositoryBindingContext context) => true;

		public override Type ComponentType => typeof(IVoiceDataSQLiteConnectionProvider);

		public override object CreateComponent(RepositoryBindingContext context) => this;
	}
}
