/*
 * Maintains REM.xml in a REM subfolder, mapping firmware configuration version strings to object
 * file names, and copies each result's object file beside it. The constructor loads existing
 * mappings and opens a REM.xml.new working file with two elements already started. Save writes one
 * RemMapping per version, drawn from both the results and the existing entries. Dispose closes the
 * elements and copies the working file over REM.xml only when a version not mapped before was
 * written, then deletes the working file. Save belongs between construction and Dispose, and
 * calling it twice writes each mapping twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class RealEarMeasurementWriter : IDisposable
    {
        private readonly IDirectoryService _directoryService = DirectoryService.Common;

        private const string OutputDirectory = "REM";
        private readonly XmlWriter _writer;
        private readonly IEnumerable<IFirmwareConversionResult> _results;
        /// <summary>
        /// Version mapped to object file name, as read from REM.xml. The first entry per version is
        /// kept.
        /// </summary>
        private readonly Dictionary<string, string> _existingValues = new Dictionary<string, string>();
        private readonly FileInfo _remXml;
        private readonly FileInfo _remXmlWorking;
        /// <summary>
        /// Set by Save when a result's version was absent from REM.xml. It decides whether Dispose
        /// overwrites that file.
        /// </summary>
        private bool _needsSaving;
        private bool _disposed;
        
        public RealEarMeasurementWriter(string pathToOutput, IEnumerable<IFirmwareConversionResult> results)
        {
            _results = results;
            _remXml = new FileInfo(Path.Combine(pathToOutput, OutputDirectory, "REM.xml"));
            // FileInfo.ToString returns the path it was built from, so the working file is
            // REM.xml.new in the same folder.
            _remXmlWorking = new FileInfo($"{_remXml}.new");

            if (!_remXml.Directory.Exists)
            {
                _remXml.Directory.Create();
            }

            // Reads the old mappings before the working file is opened, so Save can merge them.
            InitExistingValues();
            // XmlWriter.Create replaces any working file left from an earlier run.
            _writer = XmlWriter.Create(_remXmlWorking.FullName, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true });
            _writer.WriteStartElement("RemToFirmwareConfigurationVersion");
            _writer.WriteStartElement("RemMappings");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // free managed resources
                _writer.WriteEndElement();
                _writer.WriteEndElement();
                _writer.Close();

                // A result whose version was already mapped does not set the flag. A new object
                // file name for such a version alone therefore leaves REM.xml unchanged.
                if (_needsSaving)
                {
                    _remXmlWorking.CopyTo(_remXml.FullName, true);
                }

                // The working file is deleted whether or not it was copied.
                _remXmlWorking.Delete();
            }

            // Also set on the finalizer path, where nothing is closed or copied.
            _disposed = true;
        }

        private void InitExistingValues()
        {
            if (!_remXml.Exists)
            {
                return;
            }

            // Any failure stops reading and is swallowed. Entries read before it are kept.
            try
            {
                using (var reader = XmlReader.Create(_remXml.FullName))
                {
                    while (!reader.EOF)
                    {
                        // A RemMapping node without a Version attribute makes ContainsKey throw on
                        // null, which ends reading through the catch.
                        if (reader.LocalName == "RemMapping" &&
                            !_existingValues.ContainsKey(reader.GetAttribute("Version")))
                        {
                            _existingValues.Add(reader.GetAttribute("Version"), reader.GetAttribute("ObjectFile"));
                        }

                        reader.Read();
                    }
                }
            }
            catch
            {
            }
        }

        public void Save()
        {
            // The first result per version wins, and later results with the same version are
            // ignored.
            var distinctResults = new Dictionary<string, IFirmwareConversionResult>();
            foreach (var result in _results)
            {
                string version = result.Version.String;
                if (!distinctResults.ContainsKey(version))
                {
                    distinctResults.Add(version, result);
                }
            }

            // Sorted with the default string comparer, so "10" comes before "9".
            foreach (string version in distinctResults.Keys.Union(_existingValues.Keys).OrderBy(v => v))
            {
                _writer.WriteStartElement("RemMapping");
                _writer.WriteAttributeString("Version", version);
                // A result overrides the existing entry for the same version. Its object file is
                // copied even if the version was already mapped.
                if (distinctResults.ContainsKey(version))
                {
                    _writer.WriteAttributeString("ObjectFile", distinctResults[version].OutputFilename);
                    CopyObjectFile(new FileInfo(distinctResults[version].SourcePath), distinctResults[version].OutputFilename);
                    _needsSaving = _needsSaving || !_existingValues.ContainsKey(version);
                }
                else
                {
                    _writer.WriteAttributeString("ObjectFile", _existingValues[version]);
                }

                _writer.WriteEndElement();
            }
        }

        private void CopyObjectFile(FileInfo inputPath, string destinationName)
        {
            // If the source file is missing, the same path with ".enc" appended is tried.
            string encPath = inputPath.Exists ? inputPath.FullName : $"{inputPath.FullName}.enc";
            using (var streamReader = _directoryService.OpenReadFile(encPath))
            {
                // This check is case-insensitive and has no dot, unlike the ".enc" test in
                // EmmFirmwareDefinitionConverter.
                var stream = encPath.EndsWith("enc", StringComparison.OrdinalIgnoreCase)
                    ? DataEncryptor.Decrypt(streamReader, null)
                    : streamReader;
                // File.Create overwrites any file of that name in the REM folder.
                using (var outputStream = File.Create(Path.Combine(_remXml.Directory.FullName, destinationName)))
                {
                    stream.CopyTo(outputStream);
                }
            }
        }

        /// <summary>
        /// Runs Dispose(false), which only sets the disposed flag.
        /// </summary>
        ~RealEarMeasurementWriter()
        {
            Dispose(false);
        }
    }
}
