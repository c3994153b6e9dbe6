using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Discovery
{
	public class AdvertisementScanner : IAdvertismentScanner , ILogConsumer
	{
		private readonly INordicByteLayerComms _byteLayerComms;
		private readonly AdvertisementCallbackHandler _advertisementHandler;
		private readonly INordicBLEDongle _dongle;
		protected IGAPDiscoveryParams LastParams { get; set; }
		public ILogger Log { get; protected set; }

		/// <summary>
		/// The first four bytes are left free ahead of the payload; the send length adds those four
		/// back.
		/// </summary>
		private readonly byte[] _cmdBuf = new byte[256]; // smaller than our max packet length (which is actually 257), but at least as big as our pkt will ever be.
		private readonly AsyncLock _cmdLock = new AsyncLock();
		private bool _disposed;

		public AdvertisementScanner( INordicByteLayerComms nordicVCP, INordicBLEDongle dongle )
		{
			_byteLayerComms = nordicVCP ?? throw new ArgumentNullException( nameof( nordicVCP ) );
			_dongle = dongle ?? throw new ArgumentNullException( nameof( dongle ) );
			Log = NordicBLEInstanceProvider.RequestLogInstanceFromProvider("Scanner");

			_advertisementHandler = new AdvertisementCallbackHandler()
			{
				Log = this.Log,
			};
		}

		public static async Task<IAdvertismentScanner> CreateAsync( INordicByteLayerComms nordicVCP, INordicBLEDongle dongle )
		{
			AdvertisementScanner retScan = new AdvertisementScanner( nordicVCP, dongle );
			await retScan.RegisterScanner().ConfigureAwait( false );
			return retScan;
		}

		protected Task RegisterScanner()
		{
			// Progress captures the current synchronization context when created, so it is built
			// with none and callbacks run on the thread pool.
			SynchronizationContextSwitcher.NoContext( () =>
			{
				_advertisementHandler.RegisteredProgress = new Progress<IPeriphDiscoveryScan>( _advertisementHandler.ReceiveAdvertisementUpdate );
			} );

			_byteLayerComms?.PeriphDiscoveryReporter?.RegisterIProgress( _advertisementHandler.RegisteredProgress );
			return Task.CompletedTask;
		}

		public async Task<IReadOnlyDictionary<IBLEAddr, IReadOnlyList<IPeriphDiscoveryScan>>> ScanAndReturnAdvertisements( CancellationToken token, TimeSpan duration, IGAPDiscoveryParams discoveryParams, bool useExtendedScanApiIfSupported, IProgress<IPeriphDiscoveryScan> progress = null )
		{
			// One scan at a time per scanner; the shared command buffer and handler state depend
			// on this lock.
			using ( ( await _cmdLock.LockAsync( token ).ConfigureAwait( false ) ) )
			{
				if ( discoveryParams == null )
					throw new ArgumentNullException( nameof( discoveryParams ) );

				// if the user specifies a negative (or 0, but I imagine for Nordic firmware that means 0 and infinite probably) timeout, but no cancellation token, that is an error.
				if ( duration.TotalMilliseconds <= 0 && !token.CanBeCanceled )
				{
					Log.LogWarning( "Cannot scan with infinite duration and no token" );
					throw new ArgumentOutOfRangeException( "Cannot scan with infinite duration and no token" );
				}

				Log.LogInformation( "Starting discovery on " + _dongle.SerialNumber );

				try
				{
					// and send out a send
					NordicVCPCmdHeader hdr = new NordicVCPCmdHeader();
					if ( useExtendedScanApiIfSupported && NordicCommand.cmd_peripheral_scan_extended_async.IsCommandSupportedOnFirmwareVersion( _dongle.FirmwareVersion ) )
					{
						Log.LogDebug( $"The extended advertisement API is available on version {_dongle.FirmwareVersion} and the caller requested it be used." );
						hdr.Cmd = NordicCommand.cmd_peripheral_scan_extended_async;
					}
					else
					{
						Log.LogDebug( $"The extended advertisement API is NOT available on version {_dongle.FirmwareVersion} and won't be used. Did the caller request it be used? {useExtendedScanApiIfSupported}." );
						hdr.Cmd = NordicCommand.cmd_peripheral_scan_async;
					}
					// The payload is the discovery parameters followed by the four-byte duration.
					hdr.PayloadLength = (ushort)(4 + discoveryParams.WireSizeInBytes);

					// big endian (network byte order) duration of scan in ms
					int msDuration = (int)duration.TotalMilliseconds;

					// assemble payload after the header space
					Memory<byte> msg = _cmdBuf.AsMemory(  4, hdr.PayloadLength );
					discoveryParams.FillToBuffer( msg );
					msg = msg.Slice( discoveryParams.WireSizeInBytes );
					// BitConverter uses machine byte order, which is little endian on common
					// platforms.
					BitConverter.GetBytes( msDuration ).CopyTo( msg.Span );

					_advertisementHandler.ExternalProgress = progress;
					// Results from an earlier scan are dropped before reporting is switched on.
					_advertisementHandler.DiscoveredDict.Clear();
					// Active relies on externalprogress, set this _after_ that, allowing us to set _both_ these fields
					// under the "active" field's lock to make it atomic.
					_advertisementHandler.Active = true;

					AsyncManualResetEvent scanDone = new AsyncManualResetEvent();
					// We will only get a response packet if something _goes wrong_.
					// if the scan completes successfully, we won't get a response, but will instead get an event.
					Action<INordicVCPCommand> onResponse = cmd =>
					{
						scanDone.Set();
					};

					// regiser our consumer, which will wait for the result of the above command.
					int registeredKey = 65581;
					try
					{
						// cancel _both_ the external token (requested by the caller) and our timer below - any cancellation should cancel the scan
						using ( CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource( token ) )
						{
							// loop until we get a valid registered event - might need to add another one due to the race condition
							while ( !_byteLayerComms.AsyncResponseProducer.RegisterConsumer( registeredKey,
								onResponse, true /*we will get only one response*/, false ) )
							{
								++registeredKey;
							}

							// send "scan async" --> device sends response saying we the command was accepted and the callbacks will start.
							await _byteLayerComms.SendCommandAsync( hdr.Cmd, _cmdBuf, (ushort)(4 + hdr.PayloadLength), CancellationToken.None, TimeSpan.FromMilliseconds( 6_000 ) ).ConfigureAwait( false );

							// we hit a race condition between a response from the processing above and ending the task manually here
							// there were two symptoms
							// 1. exceptions getting thrown when we call .Cancel, calling 'cancel' on a task that already completed
							// 2. even though we got a response, we would timeout here and throw an Operation Canceled exception
							// #2 is maybe incorrect logic below, if I'm comparing durations from timespans wrong someplace
							// #1 allow .Cancel to throw, but catch the exception. We don't care if task was already finished.,
							TimeSpan timeout = duration < TimeSpan.Zero ? Timeout.InfiniteTimeSpan : duration.Add( TimeSpan.FromMilliseconds( 3_000 ) );
							Task scanDoneTask = scanDone.WaitAsync( token );
							var completed = await Task.WhenAny( Task.Delay( timeout, linkedCts.Token ), scanDoneTask ).ConfigureAwait(false);
							linkedCts.Cancel();
							_advertisementHandler.Active = false;
							// Only a cancelled caller token throws; running out the timeout
							// returns whatever was collected.
							if ( completed != scanDoneTask || scanDoneTask.IsCanceled )
								token.ThrowIfCancellationRequested();
						}
					}
#pragma warning disable CA1031 // Do not catch general exception types
					catch ( OperationCanceledException )
					{
						_advertisementHandler.Active = false;
						throw;
					}
					finally// always turn off the scanner, even if this voluntarily cancels the scan, status code will be BLE_GAP_ERROR_SCAN_STOPPED and we ignore it.
#pragma warning restore CA1031 // Do not catch general exception types
					{
						_advertisementHandler.Active = false;
						// A stop is always sent, even after normal completion, and any resulting
						// stop status is ignored.
						await _byteLayerComms.SendCommandAsync( NordicCommand.cmd_cancel_peripheral_scan_async, _cmdBuf, 4, CancellationToken.None, TimeSpan.FromSeconds( 6 ) ).ConfigureAwait( false );
						// this expects that _only_ the scan cmd gets this result code. And that's true in 1.4.3, but in the future we may need to
						// make it more resilient by unregistering this listener when the "scan async" returns. Leaving it in for now though.
						_byteLayerComms.AsyncResponseProducer.RemoveConsumer( registeredKey );
					}

					LastParams = discoveryParams;

					// make a copy to return.
					Dictionary<IBLEAddr, IReadOnlyList<IPeriphDiscoveryScan>> ret = new Dictionary<IBLEAddr, IReadOnlyList<IPeriphDiscoveryScan>>( _advertisementHandler.DiscoveredDict.Count );
					// Queues are copied into lists so the caller's result does not change if
					// reports keep arriving.
					foreach ( KeyValuePair<IBLEAddr, ConcurrentQueue<IPeriphDiscoveryScan>> item in _advertisementHandler.DiscoveredDict )
					{
						ret.Add( item.Key, item.Value.ToList() );
					}

					Log.LogInformation( $"Found {ret.Count} peripherals on {_dongle.SerialNumber}" );

					return ret;
				}
				catch ( OperationCanceledException )
				{
					Log.LogDebug( "Scan cancelled early on " + _dongle.SerialNumber );
					throw;
				}
				catch ( Exception ex )
				{
					Log.LogDebug( $"Caught {ex} trying to scan on {_dongle.SerialNumber}" );
					throw;
				}
				finally
				{
					// Clearing the external progress keeps later reports from reaching a caller
					// whose scan has ended.
					_advertisementHandler.Active = false;
					_advertisementHandler.ExternalProgress = null;
				}
			}
		}

		public void Dispose()
		{
			if( !_disposed )
			{
				_disposed = true;
				try
				{
					// Dispose only detaches the handler and swallows any failure; it never stops a
					// running scan.
					_byteLayerComms?.PeriphDiscoveryReporter?.RemoveIProgress( _advertisementHandler?.RegisteredProgress );
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Gathers reports by address between scans; all fields share one lock so Active and
		/// ExternalProgress are seen consistently.
		/// </summary>
		private class AdvertisementCallbackHandler
		{
			private IProgress<IPeriphDiscoveryScan> _externalProgress;
			private IProgress<IPeriphDiscoveryScan> _registeredProgress;
			private bool _active;
			private readonly Object _fieldLock = new Object();
			private ConcurrentDictionary<IBLEAddr, ConcurrentQueue<IPeriphDiscoveryScan>> _discoveredDict;

			public IProgress<IPeriphDiscoveryScan> ExternalProgress
			{
				get
				{
					lock( _fieldLock )
					{
						return _externalProgress;
					}
				}
				set
				{
					lock( _fieldLock )
					{
						_externalProgress = value;
					}
				}
			}

			public IProgress<IPeriphDiscoveryScan> RegisteredProgress
			{
				get
				{
					lock( _fieldLock )
					{
						return _registeredProgress;
					}
				}
				set
				{
					lock( _fieldLock )
					{
						_registeredProgress = value;
					}
				}
			}

			public bool Active
			{
				get
				{
					lock( _fieldLock )
					{
						return _active;
					}
				}
				set
				{
					lock( _fieldLock )
					{
						_active = value;
					}
				}
			}

			public ILogger Log { get; set; }

			public ConcurrentDictionary<IBLEAddr, ConcurrentQueue<IPeriphDiscoveryScan>> DiscoveredDict
			{
				get
				{
					lock( _fieldLock )
					{
						return _discoveredDict;
					}
				}
			}

			public AdvertisementCallbackHandler()
			{
				_discoveredDict = new ConcurrentDictionary<IBLEAddr, ConcurrentQueue<IPeriphDiscoveryScan>>();
			}

			public void ReceiveAdvertisementUpdate( IPeriphDiscoveryScan scanUpdate )
			{
				// Reports arriving while no scan runs are discarded, not stored.
				if ( !Active )
					return;

				try
				{
					if( scanUpdate == null || scanUpdate.Address == null)
					{
						Log?.LogWarning( $"Received null advertisement report.." );
						return;
					}
					// Duplicate addresses append to the existing queue, keeping every report in
					// arrival order.
					if( DiscoveredDict.TryGetValue( scanUpdate.Address, out ConcurrentQueue<IPeriphDiscoveryScan> existingScans ) )
						existingScans.Enqueue( scanUpdate );
					else
					{
						// TryAdd may lose a race to another thread; reading back afterwards always
						// yields the queue that won.
						DiscoveredDict.TryAdd( scanUpdate.Address, new ConcurrentQueue<IPeriphDiscoveryScan>() );
						DiscoveredDict.TryGetValue( scanUpdate.Address, out ConcurrentQueue<IPeriphDiscoveryScan> newReport );
						newReport.Enqueue( scanUpdate );
					}

					ExternalProgress?.Report( scanUpdate );
				}
				catch( Exception ex )
				{
					// Exceptions are logged and swallowed because this runs on a callback thread
					// with no caller to receive them.
					Log?.LogInformation( $"Caught exception {ex} in discovery callback" ); // our callbacks come in on a separate thread, so don't throw, but log as much information as we can
				}
			}
		}
	}
}
