/*
 * Hands out one cached stream reader per modality and withholds readers for modalities the device
 * does not support. The async entry point asks the device for its capabilities only while the
 * unsupported set is still unknown, then passes the result to the synchronous method. That method
 * computes the unsupported set from the capabilities, then returns null for an unsupported
 * modality, the cached reader if one exists, or a new reader that it adds to the cache. Cache and
 * unsupported-set updates run under one lock, and Dispose disposes every cached reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
	/// <summary>
	/// Manages modality stream readers; stream readers are cached in order to throw an exception if an attempt is made to
	/// read from a given modality more than once concurrently.
	/// </summary>
	public sealed class ModalityStreamReaderFactory : IModalityStreamReaderFactory, IDisposable
	{
		private readonly object _cacheLock = new object();
		/// <summary>
		/// Holds at most one reader per modality: the first request creates it, and later requests
		/// for the same modality get the same instance back.
		/// </summary>
		private readonly Dictionary<OperableModalityIdentifiers, ModalityStreamReader> _streamReaderCache = new Dictionary<OperableModalityIdentifiers, ModalityStreamReader>();

		private readonly IBleDeviceConnection _deviceConnection;
		private readonly IPiccoloMultimodalServiceNotifier _multimodalServiceNotifier;
		private readonly IMmGetModalityIdentifierCapabilitiesV1Command _getCapabilitiesCommand;
		private readonly IMmStartRecordsRequestV2Command _startCommand;
		private readonly IMmStopRecordsRequestV2Command _stopCommand;
		private readonly ICategorizedLogger _logger;

		/// <summary>
		/// Stays null until a capabilities set is supplied. After that it holds every enum value
		/// not reported as supported, and it is rebuilt whenever a non-null set is passed in.
		/// </summary>
		private ISet<OperableModalityIdentifiers> _unsupportedModalities;

		public ModalityStreamReaderFactory(
			IBleDeviceConnection deviceConnection,
			IPiccoloMultimodalServiceNotifier multimodalServiceNotifier,
			IMmGetModalityIdentifierCapabilitiesV1Command getModalityIdentifierCapabilitiesCommand,
			IMmStartRecordsRequestV2Command startCommand,
			IMmStopRecordsRequestV2Command stopCommand,
			ICategorizedLogger logger)
		{
			_deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));
			_multimodalServiceNotifier = multimodalServiceNotifier.ThrowIfNull(nameof(multimodalServiceNotifier));
			_getCapabilitiesCommand = getModalityIdentifierCapabilitiesCommand.ThrowIfNull(nameof(getModalityIdentifierCapabilitiesCommand));
			_startCommand = startCommand.ThrowIfNull(nameof(startCommand));
			_stopCommand = stopCommand.ThrowIfNull(nameof(stopCommand));
			_logger = logger.ThrowIfNull(nameof(logger));
		}

		/// <inheritdoc/>
		public async Task<IModalityStreamReader> GetModalityStreamReaderAsync(OperableModalityIdentifiers modalityIdentifier)
		{
			// Left null once the unsupported set is known, so no device query is made and the
			// cached set is reused.
			ISet<int> supportedModalitiesCapabilities = null;
			if (_unsupportedModalities == null)
			{
				supportedModalitiesCapabilities = await _getCapabilitiesCommand.GetModalityIdentifierCapabilitiesAsync(false).ConfigureAwait(false);
			}

			return GetModalityStreamReader(modalityIdentifier, supportedModalitiesCapabilities);
		}

		/// <inheritdoc/>
		public IModalityStreamReader GetModalityStreamReader(OperableModalityIdentifiers modalityIdentifier, ISet<int> supportedModalitiesCapabilities)
		{
			lock (_cacheLock)
			{
				if (supportedModalitiesCapabilities != null)
				{
					// Except keeps each enum value missing from the supported result. For example,
					// enum values A, B and C with A and B supported leaves {C}.
					var allSupportedModalities = MultimodalSubsystem.GetModalitiesFromCapabilities(supportedModalitiesCapabilities, _logger);
					var allModalities = EnumUtils.GetValues<OperableModalityIdentifiers>();
					_unsupportedModalities = new HashSet<OperableModalityIdentifiers>(allModalities.Except(allSupportedModalities));
				}

				// The first call must provide a capabilities set. Until one arrives there is
				// nothing to check the modality against.
				if (_unsupportedModalities == null)
				{
					throw new ArgumentNullException(nameof(supportedModalitiesCapabilities), "The set of supported modalities must be provided to this factory at least once.");
				}

				if (_unsupportedModalities.Contains(modalityIdentifier))
				{
					// An unsupported modality yields null rather than an exception, so callers
					// must check the result.
					return null;
				}

				if (_streamReaderCache.ContainsKey(modalityIdentifier))
				{
					return _streamReaderCache[modalityIdentifier];
				}

				var modalityStreamReader = new ModalityStreamReader(
					modalityIdentifier,
					_deviceConnection,
					_multimodalServiceNotifier,
					_startCommand,
					_stopCommand,
					_logger);

				// The check and the Add run inside the same lock, so two threads cannot both
				// create a reader for one modality.
				_streamReaderCache.Add(modalityIdentifier, modalityStreamReader);
				return modalityStreamReader;
			}
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			lock (_cacheLock)
			{
				foreach (var streamReader in _streamReaderCache.Values)
				{
					streamReader.Dispose();
				}
			}
		}
	}
}
