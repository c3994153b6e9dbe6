/*
 * Remembers update progress for one device in a text file named after the device ID, so that an
 * interrupted update can resume. The stored value is a single integer index, which is read lazily
 * and cached after the first successful read. RemainingSteps uses that index to drop earlier steps
 * that may be skipped. AdvanceProgress increments the index by one and rewrites the file, and
 * DeleteProgressData removes the file once the update no longer needs it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using JetBrains.Annotations;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService
{
    [PublicAPI]
    public class StepBypassService : IStepBypassService
    {
        /// <summary>
        /// The device ID is inserted into this format, and the result is placed inside the backup
        /// directory.
        /// </summary>
        private const string ProgressFilenameFormat = "Progress-{0}.txt";

        private readonly string _uniqueDeviceId;
        private readonly string _backupDirectory;
        private readonly ICategorizedLogger _logger;
        private readonly IDirectoryService _directoryService;
        private readonly IReadOnlyList<IRecoverableFirmwareUpdateStep> _updateSteps;

        private string _progressFilename;
        /// <summary>
        /// -1 means no progress has been recorded or loaded yet.
        /// </summary>
        private int _highestCompletedStepIndex = -1;

        public StepBypassService(Logger logger, string uniqueDeviceId, string backupDirectory, IDirectoryService directoryService, IReadOnlyList<IRecoverableFirmwareUpdateStep> updateSteps)
        {
            updateSteps.ThrowIfNullOrEmpty(nameof(updateSteps));

            _updateSteps = updateSteps;
            _directoryService = directoryService.ThrowIfNull(nameof(directoryService));
            _uniqueDeviceId = uniqueDeviceId.ThrowIfNullOrWhiteSpace(nameof(uniqueDeviceId));
            _backupDirectory = backupDirectory.ThrowIfNullOrWhiteSpace(nameof(backupDirectory));
            _logger = logger.ThrowIfNull(nameof(logger)).BindCategory(typeof(StepBypassService));
        }

        private int HighestCompletedStepIndex
        {
            get
            {
                // The file is read again while the value is -1, but a loaded or advanced value is
                // never re-read. Deleting the file does not reset this cache.
                if (_highestCompletedStepIndex == -1 && ProgressDataExists())
                {
                    _highestCompletedStepIndex = ReadPersistentIndex();
                }

                return _highestCompletedStepIndex;
            }

            set => _highestCompletedStepIndex = value;
        }

        private string ProgressFilename
        {
            get
            {
                if (_progressFilename == null)
                {
                    _progressFilename = Path.Combine(_backupDirectory, string.Format(CultureInfo.InvariantCulture, ProgressFilenameFormat, _uniqueDeviceId));
                }

                return _progressFilename;
            }
        }

        public IReadOnlyCollection<IRecoverableFirmwareUpdateStep> RemainingSteps
        {
            get
            {
                int highestCompletedStepIndex = HighestCompletedStepIndex;
                // With no progress, the original list is returned unchanged.
                if (highestCompletedStepIndex == -1)
                {
                    return _updateSteps;
                }

                var remainingSteps = new List<IRecoverableFirmwareUpdateStep>(_updateSteps.Count);
                for (int i = 0; i < _updateSteps.Count; ++i)
                {
                    IRecoverableFirmwareUpdateStep step = _updateSteps[i];
                    // Positions up to and including the stored index are kept only if they cannot
                    // be skipped. For example, a stored index of 2 with five steps keeps positions
                    // 0 to 2 only when they are marked as not skippable, and always keeps
                    // positions 3 and 4.
                    if (i < highestCompletedStepIndex + 1)
                    {
                        if (!step.UpdateStep.CanBeSkippedOnRecovery)
                        {
                            remainingSteps.Add(step);
                        }
                    }
                    else
                    {
                        remainingSteps.Add(step);
                    }
                }

                return remainingSteps;
            }
        }

        public void AdvanceProgress(IRecoverableFirmwareUpdateStep completedStep)
        {
            completedStep.ThrowIfNull(nameof(completedStep));

            // A step whose checkpoint is not above the current index leaves the file untouched.
            // Repeating the same step therefore does not advance progress.
            if (completedStep.Checkpoint > HighestCompletedStepIndex)
            {
                // The index goes up by one, not to the step's checkpoint value.
                HighestCompletedStepIndex++;
                var directory = Path.GetDirectoryName(ProgressFilename);
                if (!_directoryService.DirectoryExists(directory))
                {
                    _directoryService.CreateDirectory(directory, false);
                }

                // CreateFile writes the index as invariant-culture text, and ReadPersistentIndex
                // parses it back.
                using (Stream stream = _directoryService.CreateFile(ProgressFilename))
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(HighestCompletedStepIndex.ToString(CultureInfo.InvariantCulture));
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public void DeleteProgressData()
        {
            if (ProgressDataExists())
            {
                _directoryService.DeleteFile(ProgressFilename);
            }
            else
            {
                // A missing file is only logged as a warning, so calling this twice does not fail.
                _logger.Warn(Invariant($"Trying to delete a progress file for device with ID '{_uniqueDeviceId}' when there isn't one."));
            }
        }

        public bool ProgressDataExists() => _directoryService.FileExists(ProgressFilename);

        private int ReadPersistentIndex()
        {
            // Reads the _progressFilename field directly. It is filled only because
            // ProgressDataExists, which is called first in the getter, has already gone through
            // ProgressFilename.
            var index = int.Parse(_directoryService.ReadAllBytes(_progressFilename).Utf8ToString(), CultureInfo.InvariantCulture);
            // The stored index must fall in the range 0 to step count - 1. Out-of-range or
            // non-numeric content throws instead of silently skipping steps.
            if (index < 0 || index >= _updateSteps.Count)
            {
                throw new InvalidDataException(Invariant($"Invalid progress index '{index}'. Expecting a value in the range 0 <= x < {_updateSteps.Count}."));
            }

            return index;
        }
    }
}
