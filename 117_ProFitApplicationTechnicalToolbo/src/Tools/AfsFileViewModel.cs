using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Microsoft.Win32;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.TechnicalToolbox.Tools
{
    /// <summary>
    /// ViewModel class which encapsulates the properties of the files on the instrument which can be read up details concerning them
    /// </summary>
    public class AfsFileViewModel : ViewModelBase
    {
        #region Private fields ---------------------------------------------------------
        
        /// <summary>
        /// <see cref="IFittingInstrument"/> object for the session represented in this viewmodel
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;

        #endregion --------------------
        
        /// <summary>
        /// Constructor for teh <see cref="AfsFileViewModel"/> class
        /// </summary>
        /// <param name="fittingInstrument"><see cref="IFittingInstrument"/> object representing the side of the session to which the is related</param>
        /// <param name="fileId">The file id of the file</param>
        /// <param name="logFileId">The <see cref="LogFileIds"/> associated with this file</param>
        /// <param name="fileTypeId">The <see cref="FileTypeIds"/> associated with this file</param>
        internal AfsFileViewModel(IFittingInstrument fittingInstrument, ushort fileId, LogFileIds logFileId, FileTypeIds fileTypeId)
        {
            // Store new member values
            _fittingInstrument = fittingInstrument;
            
            // These three must be set before GetName runs, because the name is derived from them.
            FileId = fileId;
            LogFileId = logFileId;
            FileTypeId = fileTypeId;

            // The name is computed once here; later changes to parameter metadata are not
            // reflected in the list.
            Name = GetName();
            SaveToFileCommand = new AsyncDelegateCommand(SaveAfsFileAsync);
        }

        #region AfsFile properties -----------------------------------------------------

        /// <summary>
        /// Gets the value of the file id
        /// </summary>
        public ushort FileId { get; }
        
        /// <summary>
        /// Gets the <see cref="FileTypeIds"/> for the file
        /// </summary>
        public FileTypeIds FileTypeId { get; }

        /// <summary>
        /// Gets a string representation of the <see cref="FileTypeId"/>
        /// </summary>
        public string FileTypeIdHex => $"0x{(int)FileTypeId:X2}";

        /// <summary>
        /// Gets the  <see cref="LogFileIds"/> for this file
        /// </summary>
        public LogFileIds LogFileId { get; }

        /// <summary>
        /// Gets the name associated with this file
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Method which gets the name associated with this file
        /// </summary>
        /// <returns><see cref="string"/> representation of the file name</returns>
        private string GetName()
        {
            // Falls back to the type name, or "LogFileId (FileTypeId)" for log files, when no
            // specific name is known for the type and id.
            switch (FileTypeId)
            {
                case FileTypeIds.Custom: // 2
                    switch (FileId)
                    {
                        // Ids 0x00 to 0x02 and 0x4248 are the only Ble ids with a specific name;
                        // others fall back to the generic name.
                        case 0x00:
                            return "BleBondKeys";
                        case 0x01:
                            return "BleAccessoryDatabaseManagement";
                        case 0x02: 
                            return "BleBisRecords";
                        case 0x4248:
                            return "BleScratchRegister";
                    }
                    break;
                case FileTypeIds.ContextData: // 8
                    // Parameter files take their name from the firmware metadata context whose Id
                    // equals the file id; with no matching context the generic name is used.
                    var parameterContext = _fittingInstrument.MarketedHearingAidController.HearingAidController.FirmwareControl
                        .GetComponent<ILogicalParameterAccessConfiguration>().FirmwareMetadata.Contexts
                        .FirstOrDefault(c => c.Id == FileId);
                    if (parameterContext is not null)
                    {
                        return parameterContext.Name;
                    }
                    break;
                case FileTypeIds.Log: // 9
                    // A log file with the Default log id has no specific name and gets the generic
                    // name.
                    if (LogFileId != LogFileIds.Undefined)
                    {
                        return LogFileId.ToString();
                    }
                    break;
                case FileTypeIds.FailsafeTest: // C
                    switch (FileId)
                    {
                        case 0x64:
                            return "FailsafeTest0";
                        case 0x65:
                            return "FailsafeTest1";
                    }
                    break;
                case FileTypeIds.Package: // D
                    // The same id 0x4545 is named differently for Package and Script, so
                    // the type must be checked before the id.
                    if (FileId == 0x4545) // "EE"
                    {
                        return "DfuPackage";
                    }
                    break;
                case FileTypeIds.Script: // E
                    if (FileId == 0x4545) // "EE"
                    {
                        return "DfuPreservation";
                    }
                    break;
                case FileTypeIds.Cookie: // F
                    if (FileId == 0x434A) // "CJ"
                    {
                        return "CookieJar";
                    }
                    break;
                case FileTypeIds.Trace: // 0x10
                    if (FileId == 0x4554) // "ET"
                    {
                        return "ExceptionTrace";
                    }
                    break;
            }
            // For example, a log file with no specific name gives "LogFileId (FileTypeId)", which
            // the save command turns into "LogFileId_FileTypeId".
            return LogFileId == LogFileIds.Undefined ? $"{FileTypeId}" : $"{LogFileId} ({FileTypeId})";
        }

        #endregion
        
        #region UI #####----------------------------------------------------------------

        #region Output Commands --------------------------------------------------------
        
        /// <inheritdoc cref="SaveToFileCommand"/>
        /// <summary>
        /// <see cref="IDelegateCommand"/> object that saves the data for this file to the file system
        /// </summary>
        public ICommand SaveToFileCommand { get; }

        /// <summary>
        /// Method which saves the AFS file
        /// </summary>
        /// <param name="obj"></param>
        private async Task SaveAfsFileAsync(object obj)
        {
            // Brackets are removed and spaces become underscores so the name can go into the
            // default file name.
            string ourName = Name.Replace("(", string.Empty).
                Replace(")", string.Empty).
                Replace(" ", "_");
            var fileDialog = new SaveFileDialog 
            {
                DefaultExt = ".de",
                FileName = $"{_fittingInstrument.SerialNumber}_{_fittingInstrument.Side}_{ourName}_{FileId}.de",
                Filter = "de files (*.de)|*.de",
                Title = "Save AFS File"
            };
            
            // A cancelled dialog writes nothing, and no read is sent to the instrument.
            if (fileDialog.ShowDialog() == true)
            {
                // FileMode.Create truncates an existing file, so the file is replaced, not
                // appended to.
                using (FileStream fs = new FileStream(fileDialog.FileName, FileMode.Create))
                {
                    await SaveToStreamAsync(fs);
                }
            }
        }

        /// <summary>
        /// Saves the file to thestream given
        /// </summary>
        /// <param name="stream"><see cref="Stream"/> to which the data is to be saved</param>
        private async Task SaveToStreamAsync(Stream stream)
        {
            // The file is read from the instrument again on every save; nothing is cached.
            TaskReadAfsFile readTask = new TaskReadAfsFile(_fittingInstrument.Side, FileId, FileTypeId);
            var result = await _fittingInstrument.CommServices.CommunicationsManager.
                TaskRunner.ExecuteTaskAsync(readTask).ConfigureAwait(false);
            // On a failed or incomplete read nothing is written, which leaves the file created by
            // the caller empty.
            if (result && readTask.Status == CommunicationsTaskStatus.Completed)
            {
                // Save file
                var fileData = readTask.Result;
                using StreamWriter writer = new StreamWriter(stream, Encoding.ASCII);
                // Each byte becomes two upper-case hex digits on its own line; for example, bytes
                // 0x0A 0xFF give the lines "0A" and "FF".
                foreach (byte b in fileData)
                {
                    // One line per byte.
                    await writer.WriteLineAsync($"{b:X2}".ToUpper(CultureInfo.InvariantCulture)).ConfigureAwait(false);
                }
            }
        }
        
        #endregion

        #endregion
    }
}
