/*
 * Reads the device's DFU control parcel log in one request and turns its frames into image segment
 * records and bookmarks. The public method sizes the read as the per-record byte length times the
 * parcel count reported by the AID. It turns protocol failures and a frame count mismatch into
 * MalformedDfuControlParcelPackageFileException, then passes the frames to a private parser. The
 * parser walks the frames in order, chooses each frame's handling from its first byte, and holds
 * the fields of a begin block parcel until its matching end parcel arrives, building one record
 * per pair. Any ordering or DFU id violation stops parsing with an exception, and a begin parcel
 * still open at the end becomes an unpaired record.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog
{
    /// <summary>
    /// Implements procedure logic to read and parse the device-stored control parcels from the log file created during the install of a DFU update.
    /// </summary>
    public class ReadAndParseDfuControlPackageLogFile : IReadAndParseDfuControlPackageLogFile
    {
        /// <summary>
        /// Caps both the record length accepted by the constructor and the total byte count of one
        /// read; at 18 bytes per record this allows at most 932067 parcels (16777215 / 18, integer
        /// division).
        /// </summary>
        private const int MaximumControlParcelRecordsLength = 16777215; // 2^24 - 1
        private const int ControlParcelRecordByteLengthInFile = 18; // Based on the size of the beginAndOptionalEndControlParcel = 0x12 (18 bytes)
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Bytes per record in the log file; multiplied by the reported parcel count to size the
        /// single read request.
        /// </summary>
        private readonly int _controlParcelFileRecordLength;
        private readonly IAfsReadDfuPackageV1Command _readPackageParcelsCommand;

        #region Public Interface
        /// <summary>
        /// Creates a new instance of <see cref="ReadAndParseDfuControlPackageLogFile"/>.
        /// </summary>
        /// <param name="readPackageParcelsCommand">The command to read the dfu package control parcel log file.</param>
        /// <param name="logger">An optional logger to use.</param>
        /// <param name="controlParcelFileRecordLength">An optional value to provide the expected byte length of the control parcel records in the file. Should be 18 (0x12) unless the command is changed in the AFS specification.</param>
        public ReadAndParseDfuControlPackageLogFile(IAfsReadDfuPackageV1Command readPackageParcelsCommand, ICategorizedLogger logger = null, int? controlParcelFileRecordLength = ControlParcelRecordByteLengthInFile)
        {
            // When no logger is supplied, falls back to the common logger bound to this class's
            // name as its category.
            _logger = logger ?? Common.Logging.Logger.Common().BindCategory(nameof(ReadAndParseDfuControlPackageLogFile));
            // A null length falls back to 18; a supplied value is checked by ThrowIfOutOfBounds
            // against 0 and 16777215 before it is stored.
            _controlParcelFileRecordLength = controlParcelFileRecordLength?.ThrowIfOutOfBounds(nameof(controlParcelFileRecordLength), 0, MaximumControlParcelRecordsLength) ?? ControlParcelRecordByteLengthInFile;
            _readPackageParcelsCommand = readPackageParcelsCommand.ThrowIfNull(nameof(readPackageParcelsCommand));
        }

        /// <summary>
        /// Reads and parses the control parcel log file and returns the expected arrays of <see cref="DfuImageSegmentControlParcelRecord"/>s and the bookmark locations in the DFU package file.
        /// </summary>
        /// <param name="controlParcelCountReportedByAid">The number of control parcel records in the file as reported by the AID.</param>
        /// <param name="expectedDfuId">The expected DFU id since this is part of the package being parsed.</param>
        public async Task<AfsControlParcelLogRecord> ReadBlockCopyDiffAndBookmarkControlParcelsAsync(int controlParcelCountReportedByAid, uint expectedDfuId)
        {
            // Total bytes to request; for example 100 parcels at 18 bytes gives 1800. A negative
            // count gives a negative product, which the next check rejects.
            int byteLengthOfControlParcelRecords = _controlParcelFileRecordLength * controlParcelCountReportedByAid;

            // Rejects the request before any device traffic if it exceeds 2^24 - 1 bytes or is
            // negative.
            if (byteLengthOfControlParcelRecords > MaximumControlParcelRecordsLength || byteLengthOfControlParcelRecords < 0)
            {
                // Reports the limit in parcels rather than bytes: the byte cap divided by the
                // record length, which is 932067 with the default 18.
                throw new ArgumentOutOfRangeException($"Cannot read more than {MaximumControlParcelRecordsLength / _controlParcelFileRecordLength} or less than 0 parcels from the DFU package record file.");
            }

            IAfsReadDfuPackageV1BaseResponse response;
            try
            {
                // Reads the whole log from its start in one call; the byte count is converted with
                // ToMobileCompliantUInt for the length parameter.
                response = await _readPackageParcelsCommand.ReadDfuPackageAsync(
                    offset: 0,
                    length: byteLengthOfControlParcelRecords.ToMobileCompliantUInt()
                ).ConfigureAwait(false);
            }
            catch (PiccoloProtocolCommandException ex)
            {
                var message = $"Caught {ex.Message} attempting to parse the request or response bytes to read the control parcel logfile from the device, expected {controlParcelCountReportedByAid} control parcel records.";

                // The protocol exception goes to the logger only; the thrown exception carries the
                // message and null response bytes, because no response was obtained.
                _logger.Error(message, ex);
                throw new MalformedDfuControlParcelPackageFileException(message, controlParcelCountReportedByAid, false, null);
            }

            // A null frame list never matches, because null?.Count is a null int? and never equals
            // the count. So from here on the parser can index frames 0 through count - 1 directly.
            if (response.Frames?.Count != controlParcelCountReportedByAid)
            {
                throw new MalformedDfuControlParcelPackageFileException($"Something is likely wrong interpreting the response bytes of control parcel frames, or the frames are corrupt. {controlParcelCountReportedByAid} control parcels were expected, parsed {response.Frames?.Count}.", controlParcelCountReportedByAid, false, response.ResponseBytes);
            }

            // The parse limit is the reported count, which the check above made equal to the frame
            // count.
            return ParseDfuPackageFileControlParcels(response, controlParcelCountReportedByAid, expectedDfuId);
        }
        #endregion

        #region Reimplementation of manual mapping from ConAdvAFSLibrary.DLL.cs
        /// <summary>
        /// Walks the frames once, keeping at most one begin block parcel open. Its fields stay in
        /// locals until the end parcel arrives and one record is built. Copy pairs go to the first
        /// list; diff and plain write pairs go to the incremental list. Record indexes come from
        /// one counter shared by both lists, so they follow log order across them.
        /// </summary>
        private AfsControlParcelLogRecord ParseDfuPackageFileControlParcels(IAfsReadDfuPackageV1BaseResponse response, int maximumControlParcelsToParse, uint expectedDfuId)
        {
            IReadOnlyList<IAfsReadDfuPackageV1BaseFrame> records = response.Frames;
            // Holds the end type that matches the latest begin block parcel. Its initial value is
            // never used to choose a branch, because an end parcel only reaches that choice after
            // the mismatch checks have confirmed an open begin.
            DfuControlParcelsV1 expectedClosingParcelType = DfuControlParcelsV1.BeginImagePackage;
            // At most one of these three flags is ever true. Any block parcel other than the open
            // pair's own end throws in the mismatch checks, so a second begin cannot open while
            // one is pending.
            bool isOpenBeginCopyParcelForParsing = false;
            bool isOpenBeginDiffParcelForParsing = false;
            bool isOpenBeginWritePkg = false;

            // Decremented once per consumed frame, in step with frameIndex.
            var expectedRecordCount = maximumControlParcelsToParse;
            int frameIndex = 0;
            // DFU id of the latest begin block parcel. End parcels must repeat it, and it is the
            // id placed in the returned record. It stays 0 if no begin block parcel is seen.
            int dfuId = 0;

            // Always throws, so code after a failed cast never dereferences the null frame. The
            // message uses frameIndex as it is at call time.
            void LogAndThrowIfCastToExpectedTypeIsNull(string typeName)
            {
                var ex = $"The response frame at index {frameIndex} should have been of type {typeName} but was null when cast.";

                _logger.Error(ex);
                throw new MalformedDfuControlParcelPackageFileException(ex + "The DFU must be reset.", maximumControlParcelsToParse, true, response.ResponseBytes);
            }

            // Begin parcel fields carried forward to the matching end parcel, or to the unpaired
            // record after the loop. They are only read after a begin block parcel has set them,
            // so these initial values never reach a record.
            MemoryTargetIdsV1 targetSpace = MemoryTargetIdsV1.EzairoCfxPRam;
            uint targetLength = 0;
            uint segmentStart = 0;

            // temp variables in this method used on a per-frame basis which could be scrubbed per-frame
            uint sourceAddress = 0;
            // Set from each end parcel and cast to int when the record is built.
            uint blockCrc = 0;
            // Set only by a plain begin block parcel and read only for plain write records, so a
            // value left over from an earlier pair is always overwritten before use.
            bool isBeginWrite = false;
            // Copy records, built with ControlParcelNvmCopyMode.Incremental, collect here.
            var dfuImageSegmentControlParcelRecords = new List<DfuImageSegmentControlParcelRecord>(16);
            // Diff and plain write records, paired or unpaired, collect here.
            var incrementalDfuImageSegmentControlParcelRecords = new List<DfuImageSegmentControlParcelRecord>(16);
            // Bookmark frames are stored as they are, in log order.
            var controlParcelBookmarkRecords = new List<IAfsReadDfuPackageV1BookmarkFrame>(4);
            DfuImageSegmentControlParcelRecord dfuImageSegmentControlParcelRecord;
            // Allows a single begin-package parcel per log.
            bool isBeginPackageParcelParsed = false;
            // Set by the begin-package parcel and cleared by bookmark and block parcels. An Empty
            // parcel leaves it unchanged, so Empty frames between the begin package and the first
            // bookmark are tolerated.
            bool isPreviousParcelBeginPackage = false;
            // Post-incremented at each record creation, so the first record gets 0 and the next 1,
            // across both lists and the unpaired record.
            int controlParcelRecordIndex = 0;

            // see how many pairs we can parse - we can also parse unpaired parcels, but we don't know how many of those we will have to parse.
            while (frameIndex < maximumControlParcelsToParse && expectedRecordCount > 0)
            {
                IAfsReadDfuPackageV1BaseFrame currentParcel = records[frameIndex];
                int dfuIdFromCurrentParcel;

                // The first raw byte of each frame is its parcel type; the frame's specific
                // interface is then obtained with an as-cast.
                var nextParcelType = (DfuControlParcelsV1)currentParcel.GetBytes()[0];

                // case by the control parcel types, transcribed line for line from the original library with fewer direct dereferences.

                void LogAndThrowExceptionIfMismatchedBeginEndBlockParcel(bool isPairOpen, DfuControlParcelsV1 closePairParcelType)
                {
                    // An end parcel arrived with no begin of its kind open.
                    if (!isPairOpen && nextParcelType == closePairParcelType)
                    {
                        var ex = $"An unexpected End NVM Block Copy/Diff control parcel ({nextParcelType}) was parsed at response frame index {frameIndex} in the DFU package log file on the device. The DFU must be reset.";

                        _logger.Error(ex);
                        throw new MalformedDfuControlParcelPackageFileException(ex, maximumControlParcelsToParse, true, response.ResponseBytes);
                    }

                    // While a begin is open, the next parcel in this branch must be its end. For
                    // example, BeginNvmBlockCopy followed by BeginNvmBlockDiff throws here. Empty
                    // and bookmark frames skip this branch and so may sit between a begin and its
                    // end.
                    if (isPairOpen && nextParcelType != closePairParcelType)
                    {
                        var ex = $"Parcel type {nextParcelType} at response frame index {frameIndex} in the DFU package log file was not the expected closing operation parcel type {closePairParcelType}. The DFU must be reset.";

                        _logger.Error(ex);
                        throw new MalformedDfuControlParcelPackageFileException(ex, maximumControlParcelsToParse, true, response.ResponseBytes);
                    }
                }

                // Reads the captured dfuIdFromCurrentParcel, so it is called only after that
                // variable has been assigned for the current frame.
                void LogAndThrowExceptionOnMismatchedDfuIdControlParcel()
                {
                    // Compares against the expected id cast to int; for example, expected 7 and a
                    // parcel id of 9 throws here.
                    if (dfuIdFromCurrentParcel != (int)expectedDfuId)
                    {
                        var ex = $"The response frame at index {frameIndex} had a DFU ID of {dfuIdFromCurrentParcel} instead of the expected value {(int)expectedDfuId}. The DFU must be reset.";

                        _logger.Error(ex);
                        throw new MalformedDfuControlParcelPackageFileException(ex, maximumControlParcelsToParse, false, response.ResponseBytes);
                    }

                    // For a begin parcel, dfuId was just set from the same value, so this fails
                    // only for an end parcel whose id differs from its begin's.
                    if (dfuIdFromCurrentParcel != dfuId)
                    {
                        throw new MalformedDfuControlParcelPackageFileException(
                            $"An End NVM Block control parcel was received with a DFU Package ID of {dfuIdFromCurrentParcel} which didn't match the Begin NVM Block DFU Package ID {dfuId}",
                            maximumControlParcelsToParse, false,
                            response.ResponseBytes);
                    }
                }

                // Same logic as C code where the data is just cast to whatever buffer is required

                switch (nextParcelType)
                {
                    // Empty parcels count toward the total but produce nothing.
                    case DfuControlParcelsV1.Empty:
                    {
                        _logger.Warn($"A non-zero count of control parcels was returned by the aid, but we encountered a control parcel of type {DfuControlParcelsV1.Empty} at response frame index {frameIndex}.");
                        frameIndex++;
                        expectedRecordCount--;
                        break;
                    }

                    case DfuControlParcelsV1.BeginImagePackage:
                    {
                        // A second begin-package parcel anywhere in the log throws.
                        if (isBeginPackageParcelParsed)
                        {
                            _logger.Error($"At response frame index {frameIndex} in the DFU package log file there was a parcel of type {nextParcelType} when the begin package parcel had already been seen. The DFU must be reset.");
                            throw new MalformedDfuControlParcelPackageFileException($"At response frame index {frameIndex} in the DFU package log file there was a parcel of type {nextParcelType} when the begin package parcel had already been seen. The DFU must be reset.", maximumControlParcelsToParse, true, response.ResponseBytes);
                        }

                        var commandFromABson = currentParcel as IAfsReadDfuPackageV1BeginImagePackageFrame;

                        if (commandFromABson == null)
                        {
                            LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1BeginImagePackageFrame));
                        }
                        else if (commandFromABson.DfuId != expectedDfuId)
                        {
                            var ex = $"The Begin Package DFU control parcel read from the parcel log file had a DFU ID value of {commandFromABson.DfuId}, instead of the expected {expectedDfuId}. The DFU must be reset.";

                            _logger.Error(ex);
                            throw new MalformedDfuControlParcelPackageFileException(ex, maximumControlParcelsToParse, false, response.ResponseBytes);
                        }
                        else
                        {
                            // The begin-package id is only checked, not stored; dfuId comes solely
                            // from block begin parcels.
                            isBeginPackageParcelParsed = true;
                            expectedRecordCount--;
                            frameIndex++;
                            isPreviousParcelBeginPackage = true;
                        }

                        break;
                    }

                    case DfuControlParcelsV1.Bookmark:
                    {
                        // Read, then clear, so the check below sees whether the last parcel other
                        // than Empty was the begin package.
                        var followsBeginPackageParcel = isPreviousParcelBeginPackage;
                        isPreviousParcelBeginPackage = false;

                        // Only the first bookmark is constrained; once one is stored, later
                        // bookmarks may appear anywhere.
                        if (!followsBeginPackageParcel && controlParcelBookmarkRecords.Count == 0)
                        {
                            _logger.Error("The first DFU bookmark parcel was parsed from the control parcel logfile, but it did not follow a Begin Package control parcel. The DFU needs to be reset.");
                            throw new MalformedDfuControlParcelPackageFileException($"At response frame index {frameIndex} in the DFU package log file the first bookmark parcel {nextParcelType} did not follow the begin package control parcel.", maximumControlParcelsToParse, true, response.ResponseBytes);
                        }

                        var bookmarkFrame = currentParcel as IAfsReadDfuPackageV1BookmarkFrame;
                        if (bookmarkFrame == null)
                        {
                            LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1BookmarkFrame));
                        }

                        // bookmarkFrame is non-null here, because the helper throws on a failed
                        // cast.
                        controlParcelBookmarkRecords.Add(bookmarkFrame);
                        expectedRecordCount--;
                        frameIndex++;

                        break;
                    }

                    default:
                    {
                        // Any parcel reaching this branch, block or not, closes the window for the
                        // first bookmark.
                        isPreviousParcelBeginPackage = false;

                        // These checks run before the type is examined, so a parcel of an
                        // unrecognized type while a pair is open is rejected too.
                        LogAndThrowExceptionIfMismatchedBeginEndBlockParcel(isOpenBeginCopyParcelForParsing, DfuControlParcelsV1.EndNvmBlockCopy);
                        LogAndThrowExceptionIfMismatchedBeginEndBlockParcel(isOpenBeginDiffParcelForParsing, DfuControlParcelsV1.EndNvmBlockDiff);
                        LogAndThrowExceptionIfMismatchedBeginEndBlockParcel(isOpenBeginWritePkg, DfuControlParcelsV1.EndNvmBlock);

                        // Now that the old mismatch logic is done... what's the next parcel?

                        if (nextParcelType != DfuControlParcelsV1.BeginNvmBlockCopy &&
                            nextParcelType != DfuControlParcelsV1.EndNvmBlockCopy &&
                            nextParcelType != DfuControlParcelsV1.BeginNvmBlockDiff &&
                            nextParcelType != DfuControlParcelsV1.EndNvmBlockDiff &&
                            nextParcelType != DfuControlParcelsV1.BeginNvmBlock &&
                            nextParcelType != DfuControlParcelsV1.EndNvmBlock)
                        {
                            // With no pair open, unrecognized types are counted and skipped
                            // without producing a record.
                            expectedRecordCount--;
                            frameIndex++;
                            break;
                        }

                        if (nextParcelType == DfuControlParcelsV1.BeginNvmBlockCopy)
                        {
                            isOpenBeginCopyParcelForParsing = true;
                            expectedClosingParcelType = DfuControlParcelsV1.EndNvmBlockCopy;
                        }
                        else if (nextParcelType == DfuControlParcelsV1.BeginNvmBlockDiff)
                        {
                            isOpenBeginDiffParcelForParsing = true;
                            expectedClosingParcelType = DfuControlParcelsV1.EndNvmBlockDiff;
                        }
                        else if (nextParcelType == DfuControlParcelsV1.BeginNvmBlock)
                        {
                            isOpenBeginWritePkg = true;
                            expectedClosingParcelType = DfuControlParcelsV1.EndNvmBlock;
                        }
                        else
                        {
                            // An end parcel closes the pair; the checks above already ensured it
                            // is the end for the one open flag.
                            isOpenBeginCopyParcelForParsing = false;
                            isOpenBeginDiffParcelForParsing = false;
                            isOpenBeginWritePkg = false;
                        }

                        // C# requires a captured local to be definitely assigned before a local
                        // function that reads it is called. The zero is replaced below by the
                        // begin or end frame's id.
                        dfuIdFromCurrentParcel = 0;

                        switch (nextParcelType)
                        {
                            case DfuControlParcelsV1.BeginNvmBlockCopy:
                            {
                                var beginNvmBlockCopyFrame = currentParcel as IAfsReadDfuPackageV1BeginNvmBlockCopyFrame;
                                if (beginNvmBlockCopyFrame == null)
                                {
                                    LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1BeginNvmBlockCopyFrame));
                                }

                                // Length, start and memory space from the begin parcel persist
                                // until the matching end or the unpaired record.
                                dfuIdFromCurrentParcel = (int)beginNvmBlockCopyFrame.DfuId;
                                targetLength = beginNvmBlockCopyFrame.Length;
                                segmentStart = beginNvmBlockCopyFrame.TargetAddress;
                                targetSpace = (MemoryTargetIdsV1)beginNvmBlockCopyFrame.TargetSpace;

                                break;
                            }

                            case DfuControlParcelsV1.BeginNvmBlockDiff:
                            {
                                var beginNvmBlockDiffFrame = currentParcel as IAfsReadDfuPackageV1BeginNvmBlockDiffFrame;
                                if (beginNvmBlockDiffFrame == null)
                                {
                                    LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1BeginNvmBlockDiffFrame));
                                }

                                dfuIdFromCurrentParcel = (int)beginNvmBlockDiffFrame.DfuId;
                                targetLength = beginNvmBlockDiffFrame.Length;
                                // Diff begin addresses are multiplied by 256 through the shift;
                                // for example, a TargetAddress of 0x40 becomes 0x4000. Copy and
                                // plain begin addresses are used unshifted.
                                sourceAddress = beginNvmBlockDiffFrame.SourceAddress << 8;
                                segmentStart = beginNvmBlockDiffFrame.TargetAddress << 8;
                                targetSpace = (MemoryTargetIdsV1)beginNvmBlockDiffFrame.TargetSpace;

                                break;
                            }

                            case DfuControlParcelsV1.BeginNvmBlock:
                            {
                                var beginNvmBlockFrame = currentParcel as IAfsReadDfuPackageV1BeginNvmBlockFrame;
                                if (beginNvmBlockFrame == null)
                                {
                                    LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1BeginNvmBlockFrame));
                                }

                                dfuIdFromCurrentParcel = (int)beginNvmBlockFrame.DfuId;
                                targetLength = beginNvmBlockFrame.Length;
                                segmentStart = beginNvmBlockFrame.TargetAddress;
                                targetSpace = (MemoryTargetIdsV1)beginNvmBlockFrame.TargetSpace;
                                // The compression flag is true only for the exact value 1.
                                isBeginWrite = beginNvmBlockFrame.Compressed == 1;
                                break;
                            }
                        }

                        // After the flag updates, a flag that is still true means this frame was a
                        // begin; otherwise it was an end.
                        if (isOpenBeginCopyParcelForParsing || isOpenBeginDiffParcelForParsing || isOpenBeginWritePkg)
                        {
                            dfuId = dfuIdFromCurrentParcel;
                        }
                        else
                        {
                            // The end type of the open begin selects the frame interface; the
                            // mismatch checks guarantee it equals nextParcelType here.
                            switch (expectedClosingParcelType)
                            {
                                case DfuControlParcelsV1.EndNvmBlockCopy:
                                {
                                    var endNvmBlockCopyFrame = currentParcel as IAfsReadDfuPackageV1EndNvmBlockCopyFrame;
                                    if (endNvmBlockCopyFrame == null)
                                    {
                                        LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1EndNvmBlockCopyFrame));
                                    }

                                    dfuIdFromCurrentParcel = (int)endNvmBlockCopyFrame.DfuId;
                                    // For copy pairs the source address comes from the end parcel,
                                    // replacing any value left by an earlier diff begin.
                                    sourceAddress = endNvmBlockCopyFrame.SourceAddress;
                                    blockCrc = endNvmBlockCopyFrame.BlockCrc;

                                    // Copy pairs use ControlParcelNvmCopyMode.Incremental and go
                                    // to the first list.
                                    dfuImageSegmentControlParcelRecord =
                                        DfuImageSegmentControlParcelRecord.CreateFromBeginEndNvmBlockDiffOrCopyControlParcelPair(dfuId, targetSpace, segmentStart, (int)targetLength,
                                            sourceAddress, (int)blockCrc, ControlParcelNvmCopyMode.Incremental, controlParcelRecordIndex++);

                                    dfuImageSegmentControlParcelRecords.Add(dfuImageSegmentControlParcelRecord);
                                    break;
                                }

                                case DfuControlParcelsV1.EndNvmBlockDiff:
                                {
                                    var endNvmBlockDiffFrame = currentParcel as IAfsReadDfuPackageV1EndNvmBlockDiffFrame;
                                    if (endNvmBlockDiffFrame == null)
                                    {
                                        LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1EndNvmBlockDiffFrame));
                                    }

                                    dfuIdFromCurrentParcel = (int)endNvmBlockDiffFrame.DfuId;
                                    // A diff end supplies only the CRC; the source address is the
                                    // shifted one from the diff begin.
                                    blockCrc = endNvmBlockDiffFrame.BlockCrc;

                                    dfuImageSegmentControlParcelRecord =
                                        DfuImageSegmentControlParcelRecord.CreateFromBeginEndNvmBlockDiffOrCopyControlParcelPair(dfuId, targetSpace, segmentStart, (int)targetLength,
                                            sourceAddress, (int)blockCrc, ControlParcelNvmCopyMode.Differential, controlParcelRecordIndex++);

                                    // Diff records use Differential mode and go to the incremental
                                    // list.
                                    incrementalDfuImageSegmentControlParcelRecords.Add(dfuImageSegmentControlParcelRecord);
                                    break;
                                }

                                case DfuControlParcelsV1.EndNvmBlock:
                                {
                                    var endNvmBlockFrame = currentParcel as IAfsReadDfuPackageV1EndNvmBlockFrame;
                                    if (endNvmBlockFrame == null)
                                    {
                                        LogAndThrowIfCastToExpectedTypeIsNull(nameof (IAfsReadDfuPackageV1EndNvmBlockFrame));
                                    }

                                    dfuIdFromCurrentParcel = (int)endNvmBlockFrame.DfuId;
                                    blockCrc = endNvmBlockFrame.BlockCrc;

                                    // Plain write pairs pass the begin's compression flag and mark
                                    // the end parcel as present.
                                    dfuImageSegmentControlParcelRecord =
                                        DfuImageSegmentControlParcelRecord.CreateFromBeginAndOptionalEndNvmDataControlParcels(dfuId, targetSpace, segmentStart, (int)targetLength,
                                            isBeginWrite, wasMatchingEndNvmBlockParcelInLogFile: true, (int)blockCrc, controlParcelRecordIndex++);

                                    incrementalDfuImageSegmentControlParcelRecords.Add(dfuImageSegmentControlParcelRecord);
                                    break;
                                }
                            }
                        }

                        // The record is added before this check. If the check throws, the whole
                        // parse fails and no partial result is returned.
                        LogAndThrowExceptionOnMismatchedDfuIdControlParcel();
                        expectedRecordCount--;
                        frameIndex++;
                        break;
                    }
                }
            }

            // Missed records while parsing, log and exit.
            if (expectedRecordCount > 0)
            {
                _logger.Error($"The device reported there were {maximumControlParcelsToParse} control parcels stored in the DFU package file, but we only received {maximumControlParcelsToParse - expectedRecordCount} control parcels in the file contents.");
                throw new MalformedDfuControlParcelPackageFileException($"Expected {maximumControlParcelsToParse} control parcels to parse, but only received {maximumControlParcelsToParse - expectedRecordCount} control parcels.", maximumControlParcelsToParse, false, response.ResponseBytes);
            }

            // Create the unpaired parcel, if needed.
            if (isOpenBeginCopyParcelForParsing)
            {
                // A log that ends with a begin still open yields one unpaired record. Only one
                // branch can apply, because at most one flag is true. An unpaired copy record goes
                // to the first list with no CRC or source address.
                dfuImageSegmentControlParcelRecords.Add(DfuImageSegmentControlParcelRecord.CreateFromUnpairedBeginNvmBlockCopyControlParcel(dfuId, targetSpace, segmentStart, (int)targetLength, controlParcelRecordIndex++));
            }
            else if (isOpenBeginDiffParcelForParsing)
            {
                // An unpaired diff record keeps the shifted source address from its begin parcel.
                incrementalDfuImageSegmentControlParcelRecords.Add(DfuImageSegmentControlParcelRecord.CreateFromUnpairedBeginNvmBlockDiffControlParcel(dfuId, targetSpace, segmentStart, (int)targetLength, sourceAddress, controlParcelRecordIndex++));
            }
            else if (isOpenBeginWritePkg)
            {
                // An unpaired plain write record keeps the compression flag from its begin parcel.
                incrementalDfuImageSegmentControlParcelRecords.Add(DfuImageSegmentControlParcelRecord.CreateFromUnpairedBeginNvmDataControlParcel(dfuId, targetSpace, segmentStart, (int)targetLength, isBeginWrite, controlParcelRecordIndex++));
            }

            // return a dfucontrolparcel record with all the parsed records
            return new AfsControlParcelLogRecord(dfuId, dfuImageSegmentControlParcelRecords, incrementalDfuImageSegmentControlParcelRecords, controlParcelBookmarkRecords);
        }
        #endregion
    }
}
