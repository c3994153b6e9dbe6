/*
 * Streams firmware-update parcels from a parcelizer to a device as write commands, grouped into
 * chains that the command processor executes together, and yields each chain's first sequence
 * number with the device's per-command error codes. Without the async command, a chain holds up to
 * the chain limit of parcels; with it, each chain holds one parcel. In async mode, a
 * NotReadyForParcel reply makes the next chain resend that same parcel instead of fetching a new
 * one. Per-asset sequence ranges and start times are tracked across chains, so that once a chain
 * confirms an asset's last parcel, a summary of finished assets is written to a separate
 * content-transfer log. Otherwise, enumeration stops after the first chain that returns an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
	public class ParcelStreamWriter : IParcelStreamWriter
	{
		private readonly ICategorizedLogger                  _log;
		private readonly ICategorizedLogger                  _contentTransferCategoryLog;
		private readonly IDfuWriteParcelV1Command            _writeParcelCommand;
		private readonly IDfuWriteParcelAsyncV1Command       _asyncWriteParcelCommand;
		private readonly IPiccoloCommandProcessor            _commandProcessor;

		/// <summary>
		/// True only when an async write command was supplied; WriteParcelsAsync also needs the
		/// caller to request it before using it.
		/// </summary>
		public bool AsyncParcelWritesSupported => _asyncWriteParcelCommand != null;


		
		public ParcelStreamWriter( IDfuWriteParcelV1Command       writeParcelCommand,
		                           IPiccoloCommandProcessor       commandProcessor,
		                           ICategorizedLogger             log,
		                           IDfuWriteParcelAsyncV1Command? asyncWriteParcelCommand = null)
		{
			_writeParcelCommand      = writeParcelCommand.ThrowIfNull(nameof(writeParcelCommand));
			_commandProcessor        = commandProcessor  .ThrowIfNull(nameof(commandProcessor));
			_log                     = log               .ThrowIfNull(nameof(log));
			// Content-transfer summaries go to a "DFUContentTransfer" category bound on the given
			// logger's parent, falling back to the common logger when there is no parent.
			_contentTransferCategoryLog = _log.ParentLogger?.BindCategory("DFUContentTransfer") 
			                              ?? Logger.Common().BindCategory("DFUContentTransfer");
			_asyncWriteParcelCommand = asyncWriteParcelCommand;
		}
		
		
		/// <summary>
		/// Each yielded tuple's first item is the sequence number of the chain's first parcel, and
		/// the second holds one error code per command in chain order. Cancellation is checked
		/// before each chain and is also passed to parcel generation and command execution.
		/// </summary>
		public async IAsyncEnumerable<(int parcelCountSinceLastResult, IReadOnlyCollection<DfuErrors> firmwareUpdateResults)>
			WriteParcelsAsync( IDeviceFirmwareUpdateImageParcelizer parcelizer,
			                   bool                                 useAsyncParcelWriteCommandIfAvailable,
			                   [EnumeratorCancellation] CancellationToken cancellationToken = default,
			                   int                                  maximumCountOfParcelsToChain = 16,
			                   ICategorizedLogger?                  parcelDataLogConsumer = null)
		{
			// Moves every tracked asset whose recorded end is at or below currentSequenceNumber
			// into the summary text and removes it from tracking. Both structs are passed by ref
			// so that the caller sees the builder this method creates. Example: an asset recorded
			// as (20, 30) is reported once a chain's end value reaches 30.
			static void printDfuAssetsWrittenRecordAndClear( int                   currentSequenceNumber
			                                               , ref UnpackWorkData    workData
			                                               , ref PrintDataRecords  dataRecords)
			{
				if ((workData.contentParcelsTimestamps?.Any() ?? false) == false) return;
			
				var idsWithDoneSeqNumbers = workData.contentParcelsTimestamps.Where(x => x.Value.lastSeqNum <= currentSequenceNumber).ToList();
				if (idsWithDoneSeqNumbers.Count == 0) return;
			
				if (dataRecords.assetsWrittenLog is null)
						dataRecords.assetsWrittenLog = new StringBuilder( idsWithDoneSeqNumbers.Sum( x => x.Key.ContentIdentifier.Length ) 
						                                                  + 512);

				var currentTime = DateTimeOffset.UtcNow;
				// Finished assets are grouped by the chain in which they started, and each group's
				// elapsed time is measured from the start time of its lowest-sequence asset.
				foreach (var gr in idsWithDoneSeqNumbers.OrderBy(x => x.Value.firstSeqNum).GroupBy(x => x.Value.chainNumber ))
				{
					var firstOfThisChain = gr.First();
					var chainStartTime   = firstOfThisChain.Value.writeStartTime;
					var timeDiff = currentTime - chainStartTime;
					dataRecords.assetsWrittenLog.AppendLine(FormattableString.Invariant($"Finished transferring {gr.Count()} DFU assets, elapsed ms: {timeDiff.TotalMilliseconds}, start: {chainStartTime}"));
					foreach (var assetRecord in gr)
							dataRecords.assetsWrittenLog.AppendLine(FormattableString.Invariant($"\t{assetRecord.Key.ContentIdentifier}"));
				}
				foreach (var idToRemove in idsWithDoneSeqNumbers.Select(x => x.Key))
						workData.contentParcelsTimestamps.Remove(idToRemove);
			}
			
			
			parcelizer.ThrowIfNull(nameof(parcelizer));
			bool asyncWriteParcelSupported = useAsyncParcelWriteCommandIfAvailable && (_asyncWriteParcelCommand is not null);
			// Async mode sends one parcel per chain, so a NotReadyForParcel reply always refers to
			// the single parcel that the next chain resends.
			int countOfParcelsForChain = asyncWriteParcelSupported ? 1 : maximumCountOfParcelsToChain;
			
			IDeviceFirmwareUpdateParcel? prevParcel = null;
			bool canSendParcelToStartNextChain = true;
			UnpackWorkData unpackWorkData;
			PrintDataRecords unpackDataRecords;

			// Assigning the struct's only field makes the local definitely assigned before it is
			// passed by ref; the builder reset at the start of each chain does the same for the
			// other struct.
			unpackWorkData.contentParcelsTimestamps = new Dictionary<IContentParcelizer, (int firstSeqNum, int lastSeqNum, DateTimeOffset writeStartTime, int chainNumber)>(maximumCountOfParcelsToChain);

			int nextSeqNumberAfterLastContentTransfer = 0, runNumber = 0;
			// The loop keeps going after the last parcel is generated if the previous async write
			// still has to be retried.
			while (!parcelizer.AllParcelsGenerated || !canSendParcelToStartNextChain)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var commandsToWrite = new List<IPiccoloCommand<DfuErrors>>(countOfParcelsForChain);
				int? prevFirstSeqNumberInChain = null;
				var prevParcelizer = parcelizer.CurrentAsset;
				var currentParcelizer = parcelizer.CurrentAsset;
				unpackDataRecords.assetsWrittenLog = null;
				var firstToBeWritten = parcelizer.NextSequenceNumber;
				while ((commandsToWrite.Count < countOfParcelsForChain) && (!parcelizer.AllParcelsGenerated || !canSendParcelToStartNextChain))
				{
					IDeviceFirmwareUpdateParcel parcel;
					// In sync mode every parcel is fresh; in async mode a rejected parcel stays in
					// prevParcel and is sent again unchanged.
					if (!asyncWriteParcelSupported || canSendParcelToStartNextChain)
					{
						parcel = await parcelizer.GetNextParcelAsync(cancellationToken).ConfigureAwait(false);
                        parcelDataLogConsumer?.Info(parcel.ToString());
                    }
					else
					{
						parcel = prevParcel!;
					}
					
                    currentParcelizer = parcelizer.CurrentAsset;
                    // A new asset is detected when the parcelizer's current asset reference
                    // changes. Its recorded end is the first sequence number plus its parcel
                    // count, e.g. 40 + 8 = 48.
                    if (!ReferenceEquals(currentParcelizer, prevParcelizer))
					{
						var firstSeqNum = parcel.Header.SequenceNumber;
						var lastSeqNum = firstSeqNum + currentParcelizer.TotalParcelCount;
						// The threshold is set only when no asset is pending, so it tracks the end
						// of the earliest unfinished asset.
						if (!unpackWorkData.contentParcelsTimestamps.Any())
							nextSeqNumberAfterLastContentTransfer = lastSeqNum;
						
						unpackWorkData.contentParcelsTimestamps[currentParcelizer] 
								= (firstSeqNum, lastSeqNum, DateTimeOffset.UtcNow, runNumber);
						prevParcelizer = currentParcelizer;
					}

					// Captures the sequence number of the chain's first parcel; error codes are
					// later mapped to sequence numbers by adding their position in the chain.
					int firstSeqNumberInChain = prevFirstSeqNumberInChain ??= parcel.Header.SequenceNumber;
					
					IPiccoloCommand<DfuErrors> writeCommand;
					if (asyncWriteParcelSupported)
					{
						prevParcel = parcel;
						writeCommand = _asyncWriteParcelCommand!.CreateCommand(parcel);
					}
					else
					{
						writeCommand = _writeParcelCommand.CreateCommand(parcel);
					}
					parcelDataLogConsumer?.Info($"Service: {writeCommand.Service}, Length: {writeCommand.CommandBytes.Count}, Bytes: {writeCommand.CommandBytes.ToHexString(" ")}");
					commandsToWrite.Add(writeCommand);
				}

				// runNumber counts chains and tags the assets that started in this chain, which
				// groups them in the summary.
				runNumber++;
				var results = await _commandProcessor.ExecuteCommandsOfSameResponseTypeAsync<DfuErrors>(commandsToWrite, cancellationToken, _log).ConfigureAwait(false);

				int offsetInChain = 0;
				bool seenFirstError = false;
				bool sendNewChainQuery = false;
				foreach (var errorCode in results)
				{
					if (errorCode != DfuErrors.None)
					{
						seenFirstError = true;
						var seqNumber = prevFirstSeqNumberInChain.Value + offsetInChain;
						// Only NotReadyForParcel in async mode is recoverable: it blocks fetching
						// a new parcel so the next chain resends prevParcel. Any other error ends
						// enumeration after this result is yielded.
						if (asyncWriteParcelSupported && errorCode == DfuErrors.NotReadyForParcel)
						{
							sendNewChainQuery = true;
							canSendParcelToStartNextChain = false;
						}
						_log.Error($"Received an error code in response to writing parcel sequence #{seqNumber}, " +
						           $"error code: {errorCode}");
					}
					++offsetInChain;
				}

				if (!seenFirstError)
				{
					canSendParcelToStartNextChain = true;
					// This is one past the last confirmed sequence number, e.g. a chain starting
					// at 10 with 4 commands gives 14.
					var seenLastSeqNumber = prevFirstSeqNumberInChain.Value + offsetInChain;
					// After the last parcel, all remaining finished records are reported and
					// tracking is emptied.
					if (parcelizer.AllParcelsGenerated)
					{
						printDfuAssetsWrittenRecordAndClear(seenLastSeqNumber, ref unpackWorkData, ref unpackDataRecords);
						unpackWorkData.contentParcelsTimestamps.Clear();
					}
					else if ((prevFirstSeqNumberInChain.Value + offsetInChain) >= nextSeqNumberAfterLastContentTransfer)
						printDfuAssetsWrittenRecordAndClear(prevFirstSeqNumberInChain.Value + offsetInChain, ref unpackWorkData, ref unpackDataRecords);

					// Only text written during this chain is logged, and then the builder is
					// cleared.
					if (unpackDataRecords.assetsWrittenLog?.Length > 0)
					{
						_contentTransferCategoryLog.Info(unpackDataRecords.assetsWrittenLog.ToString());
						unpackDataRecords.assetsWrittenLog.Clear();
					}
				}
				yield return (prevFirstSeqNumberInChain.Value, results.AsReadOnlyCollection());
				// After a recoverable error the loop continues with a retry chain.
				if (seenFirstError && !sendNewChainQuery) yield break;
			}
		}
		
		/// <summary>
		/// Wraps the per-asset tracking dictionary so the local helper can take it by ref.
		/// </summary>
		private struct UnpackWorkData
		{
			public Dictionary<IContentParcelizer, (int firstSeqNum,  int lastSeqNum, DateTimeOffset writeStartTime, int chainNumber)>? contentParcelsTimestamps;
		}
		
		private struct PrintDataRecords
		{
			public StringBuilder? assetsWrittenLog;
		}

	}
}
