/*
 * Keeps office-system items as .saos files in one directory and also serves user preferences and a
 * configured default audiogram. SALibrary is a singleton reached through the base class Instance.
 * SetDirectory must run before any file operation, because every path is built from _directoryName
 * or _directoryInfo. CreateItem and FindItem hand out SAFileSystemItemRecord objects. The
 * IterateItems overloads load each .saos file in name order, filter it and pass it to a callback
 * until one returns true, and files that fail are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using PRINOZO.VirtualFitting.ComponentFramework.Data;

#region MineDex
using System.Configuration;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interface;
#endregion


namespace MineDex.OfficeSystem.Standalone
{
    public class SALibrary : OfficeSystemLibrary
    {
        private SALibrary()
            : base()
        {
        }

        public static void CreateInstance()
        {
            // The new object is not stored here, because Instance returns
            // OfficeSystemLibrary.Instance cast to SALibrary; once that is set, later calls do
            // nothing.
            if (Instance == null)
                new SALibrary();
        }

        public new static SALibrary Instance
        {
            // Returns null when no library exists, and the cast throws InvalidCastException when
            // the base instance is a different library type.
            get { return (SALibrary)OfficeSystemLibrary.Instance; }
        }

        /// <summary>
        /// Both stay null until SetDirectory runs, and the members that build paths or list files
        /// throw if used before then.
        /// </summary>
        string _directoryName;
        DirectoryInfo _directoryInfo;
        internal const string FileExtension = ".saos";

        internal void SetDirectory(string directoryName)
        {
            _directoryName = directoryName;
            _directoryInfo = new DirectoryInfo(_directoryName);
            // Creates the folder, including any missing parent folders, so that later saves and
            // listings find it.
            if (!_directoryInfo.Exists)
                _directoryInfo = Directory.CreateDirectory(_directoryName);
        }

        internal string GetFilenameForItemRecord(SAFileSystemItemRecord itemRecord)
        {
            // Builds "<timestamp> - <type> - <description>.saos", with "untitled" for a null
            // Description, then replaces each invalid file name character with "_". For example, a
            // round-trip time of 12:30:05 becomes 12_30_05, and a "/" in a description cannot
            // create a subfolder. Records with equal timestamp, type and description map to the
            // same file.
            var name = $"{itemRecord.SessionTimestamp:O} - {itemRecord.Type} - {itemRecord.Description ?? "untitled"}{FileExtension}";
            name = string.Join("_", name.Split(System.IO.Path.GetInvalidFileNameChars()));
            return System.IO.Path.Combine(_directoryName, name);
        }

        internal string PatientDetailsPath
        {
            get
            {
                // Holds the last patient entered through SARoot, as JSON, next to the item files.
                return Path.Combine(_directoryName, "PatientDetails.json");
            }
        }

        /// <summary>
        /// Sets the <see cref="OfficeSystemUser"/> Preferences to the Preferences.xml file.
        /// </summary>
        /// <param name="preferencesXml">An <c>XmlDocument</c> containing the current <c>User</c> Preferences.</param>
        public override void SetUserInfo(XmlDocument preferencesXml)
        {
            // A null document leaves any existing Preferences.xml untouched.
            if (preferencesXml == null)
                return;

            // File.Create truncates an existing file; the content is the UTF-8 bytes of OuterXml,
            // with no byte order mark.
            using (FileStream fs = File.Create(_directoryInfo.FullName + @"\Preferences.xml"))
            {
                byte[] info = UTF8Encoding.UTF8.GetBytes(preferencesXml.OuterXml);

                fs.Write(info, 0, info.Length);
            }
        }

        /// <summary>
        /// Gets the <see cref="OfficeSystemUser"/> Preferences from the office system library.
        /// </summary>
        /// <param name="preferencesXml">An <c>XmlDocument</c> to be populated with the <c>User</c> Preferences.</param>
        public override void GetUserInfo(ref XmlDocument preferencesXml)
        {
            // Only a missing file is handled, and the passed document is then left as the caller
            // built it; other I/O or XML errors propagate.
            try
            {
                using (FileStream fs = File.OpenRead(_directoryInfo.FullName + @"\Preferences.xml"))
                {
                    byte[] info = new byte[fs.Length];
                    fs.Read(info, 0, info.Length);

                    preferencesXml.LoadXml(UTF8Encoding.UTF8.GetString(info));
                }
            }
            catch (FileNotFoundException)
            {
                // The settings file may not be there.
                // We just let the default preferences to build.

                BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1);
            }
        }

        /// <summary>
        /// Retrieves the latest audiogram from the library and sets it as the <see cref="OfficeSystemClient"/> audiogram in the Root.
        /// </summary>
        public void ResetOfficeSystemAudiogramFromNOAHPublicData(OfficeSystemAudiogramFormat format, byte[] publicData, OfficeSystemAudiogram audiogram)
        {
            // Works from the given public data; only the first item of the result is used as the
            // audiogram XML, and both dates are set to the current UTC time.
            var value = GetLatestAudiogramXml(format, publicData);
            var date = DateTime.UtcNow;
            audiogram.SetAudiogram(date, format, publicData, value.Item1);
            audiogram.CreateDateUtc = date;
        }
        /// <summary>
        /// Retrieves the latest audiogram from the library and sets it as the <see cref="OfficeSystemClient"/> audiogram in the Root.
        /// </summary>
        public override void GetLatestAudiogram(OfficeSystemAudiogram audiogram)
        {
            // When UseDefaultAudiogram is missing or empty, the audiogram is left as it is.
            // Otherwise the same setting value serves both as the row key in 152Audiograms.csv and
            // as the path whose file times are read.
            var useDefaultAudiogram = System.Configuration.ConfigurationManager.AppSettings["UseDefaultAudiogram"];
            if (useDefaultAudiogram != null && useDefaultAudiogram != "")
            {
                var audiogramDocXml = GetLegacyAudiogramXml(LoadAudiogramFrom152AudiogramsCSV(useDefaultAudiogram));
                // GetLastWriteTime returns local time, while CreateDateUtc below takes
                // GetCreationTimeUtc.
                audiogram.SetAudiogram(File.GetLastWriteTime(useDefaultAudiogram), OfficeSystemAudiogramFormat.Undefined, null, audiogramDocXml);
                audiogram.CreateDateUtc = File.GetCreationTimeUtc(useDefaultAudiogram);
            }
        }

        static XmlDocument GetLegacyAudiogramXml(IPair<IAudiogram> chosenAudiogram)
        {
            using (Stream noahAudiogramStream = new MemoryStream())
            {
                AudiogramManager.SerializeLegacyAudiogramState(chosenAudiogram, noahAudiogramStream, true);
                XmlDocument audiogramDocXml = new XmlDocument();
                // The serializer leaves the stream positioned at its end, so it is rewound before
                // XmlDocument reads it.
                noahAudiogramStream.Seek(0, SeekOrigin.Begin);
                audiogramDocXml.Load(noahAudiogramStream);
                return audiogramDocXml;
            }
        }


        public static Pair<IAudiogram> LoadAudiogramFrom152AudiogramsCSV(string audiogramNumber)
        {
            // The CSV is read from the application folder on every call; an unknown
            // audiogramNumber throws KeyNotFoundException.
            var audiograms=LoadAudiogramCurvesFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "152Audiograms.csv"));
            // Both sides get the same air conduction thresholds, and both Audiogram objects share
            // one AudiogramSpectrum instance.
            return new Pair<IAudiogram>(
                new Audiogram { AirConductionThresholds = audiograms[audiogramNumber] },
                new Audiogram { AirConductionThresholds = audiograms[audiogramNumber] });
        }

        /// <summary>
        /// Maps the first column of each row to a spectrum of six points at 500, 1000, 1500, 2000,
        /// 3000 and 4000 Hz, taken from columns 1 to 6. For example, the row "7,10,15,20,30,40,50"
        /// gives key "7" with 10 at 500 Hz and 50 at 4000 Hz.
        /// </summary>
        private static IDictionary<string, AudiogramSpectrum> LoadAudiogramCurvesFromFile(string fullPathAndFileName)
        {
            string oneLine;
            string[] splitLine;
            StreamReader reader = new StreamReader(fullPathAndFileName);
            // count stays -1, so the loop limit never applies, and only an empty line or the end
            // of the file stops reading.
            int count = -1;
            using (reader)
            {

                IDictionary<string, AudiogramSpectrum> result = new Dictionary<string, AudiogramSpectrum>();

                //read header line (first line)
                reader.ReadLine();

                while (result.Count < count || count == -1)
                {
                    oneLine = reader.ReadLine();
                    if (string.IsNullOrEmpty(oneLine))
                        break;

                    //split the line
                    splitLine = Regex.Split(oneLine, ",");
                    //create an audiogram spectrum
                    var points = new List<AudiogramPoint>
                                {
                                    new AudiogramPoint(500, ReadCurveValue(splitLine[1])),
                                    new AudiogramPoint(1000, ReadCurveValue(splitLine[2])),
                                    new AudiogramPoint(1500, ReadCurveValue(splitLine[3])),
                                    new AudiogramPoint(2000, ReadCurveValue(splitLine[4])),
                                    new AudiogramPoint(3000, ReadCurveValue(splitLine[5])),
                                    new AudiogramPoint(4000, ReadCurveValue(splitLine[6]))
                                };
                    // A repeated key makes Dictionary.Add throw ArgumentException, which aborts
                    // the whole load.
                    result.Add(splitLine[0], new AudiogramSpectrum(points));

                }
                return result;
            }
        }

        private static int ReadCurveValue(string curveValue)
        {
            // Accepts whole numbers only, parsed with the invariant culture: "-5" works, but
            // "12.5" throws FormatException.
            return Convert.ToInt32(curveValue, CultureInfo.InvariantCulture);
        }

        public override IOfficeSystemItemRecord CreateItem(ItemRecordType type)
        {
            // The record gets no file until its Save is called.
            return SAFileSystemItemRecord.CreateNew(type);
        }

        public override IOfficeSystemItemRecord FindItem(object id)
        {
            // Matches by exact, case-sensitive full path; an id that is not a string never matches
            // and gives null.
            var file = GetSAOSFiles().FirstOrDefault(f => f.FullName.Equals(id));
            if (file == null)
                return null;
            return SAFileSystemItemRecord.ReadFromFile(file.FullName);
        }

        protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
        {
            // Restricts iteration to records whose Type equals recordType; unlike the overload
            // below, it does not check manufacturer support.
            return IterateItems(callback, wrapper => wrapper.Type == recordType);
        }

        protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback)
        {
            // The default filter passes only records whose manufacturer module ManufacturerInfos
            // reports as supported.
            return IterateItems(callback, ioFileSystemItemRecordWrapper => ManufacturerInfos.IsModuleDataSupported(ioFileSystemItemRecordWrapper.GetManufacturerInfo().ModuleID));
        }

        /// <summary>
        /// Each file is fully loaded before filtering, and the record is disposed once its callback
        /// returns. A callback that returns true stops iteration and makes the method return true;
        /// false moves on to the next file.
        /// </summary>
        private bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback, Func<IOfficeSystemItemRecord, bool> wrapperPredicate)
        {
            foreach (var file in GetSAOSFiles())
            {
                try
                {
                    using (var wrapper = SAFileSystemItemRecord.ReadFromFile(file.FullName))
                    {
                        if (wrapperPredicate(wrapper))
                        {
                            if (callback(wrapper))
                                return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from loading, the predicate or the callback itself are logged for
                    // that file and iteration continues, so one broken file does not stop the
                    // rest.
                    BasicLogManager.GetLogger(GetType()).Error("Error reading " + file.FullName, e);
                }
            }
            return false;
        }

        private IEnumerable<FileInfo> GetSAOSFiles()
        {
            // The extension test ignores case, so ".SAOS" also counts. Ordering by name sorts
            // files first by the timestamp text at the start of their names, and the directory is
            // listed afresh on each call.
            return _directoryInfo.GetFiles().Where(f => f.Extension.Equals(FileExtension, StringComparison.OrdinalIgnoreCase)).OrderBy(info => info.Name);
        }
    }
}
