/*
 * Loads and saves settings objects as XML through DataContractSerializer, with one lock per
 * settings type serializing access across threads. When the file does not exist, Load creates a
 * default instance and immediately saves it. It retries reads that fail with IOException every 100
 * ms for up to 20 seconds. Any other failure falls back to a default instance at once, and the
 * result's FileName is always the given path. Save creates the folder and file with a full-control
 * rule for Everyone, and logs and swallows IO failures.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Xml;
using System.Runtime.Serialization;
using System.Threading;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Components
{
    public static class PersistedSettingsHelper<T> where T : IPersistedSettings
    {
        /// <summary>
        /// A static field of a generic class gives each T its own lock, so loading one settings
        /// type does not block another.
        /// </summary>
        static object syncLock = new object();

        public static T Load(string fileName)
        {
            T settings = default(T);

            if (File.Exists(fileName))
            {
                lock (syncLock)
                {
                    DateTime timeoutStart = DateTime.Now;
                    bool readFile = false;
                    DataContractSerializer serializer;

                    do
                    {
                        try
                        {
#pragma warning disable CA5380
                            // FileShare.Read fails while another handle holds the file for
                            // writing; the resulting IOException goes to the retry branch.
                            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
#pragma warning restore CA5380
                            {
                                using (var reader = XmlReader.Create(file))
                                {
                                    serializer = new DataContractSerializer(typeof(T));
                                    
                                    settings = (T)serializer.ReadObject(reader);
                                    settings.FileName = fileName;
                                    readFile = true;
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            // For example, a file locked the whole time is retried roughly 200
                            // times before a default instance is returned.
                            if (DateTime.Now - timeoutStart >= TimeSpan.FromSeconds(20))
                            {
                                BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "Loading file " + fileName, ex);
                                // The default instance comes from T's parameterless constructor
                                // and is not written back, so the file on disk stays as it was.
                                settings = (T)Activator.CreateInstance(typeof(T));
                                settings.FileName = fileName;
                                readFile = true;
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Non-IO failures such as malformed XML or an unexpected root element
                            // fall back immediately, without retrying.
                            BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "Loading file " + fileName, ex);
                            settings = (T)Activator.CreateInstance(typeof(T));
                            settings.FileName = fileName;
                            readFile = true;
                        }
                    } while (!readFile);
                }
            }
            else
            {
                settings = (T)Activator.CreateInstance(typeof(T));
                settings.FileName = fileName;

                // Writes the new defaults so the file exists on the next load; Save takes syncLock
                // itself.
                Save(settings); 
            }

            return settings;
        }

        /// <summary>
        /// The object is serialized as T regardless of the interface type passed in.
        /// </summary>
        public static void Save(IPersistedSettings settings)
        {
            lock (syncLock)
            {
                var dirInfo = new DirectoryInfo(Path.GetDirectoryName(settings.FileName));
                // Starts from the folder's existing ACL when it exists, adds Everyone full
                // control, and creates the folder if it is missing.
                var dirSecurity = dirInfo.Exists ? dirInfo.GetAccessControl() : new DirectorySecurity();
                dirSecurity.SetAccessRule(new FileSystemAccessRule(SidTranslator.EveryoneGroupName, FileSystemRights.FullControl, AccessControlType.Allow));
                dirInfo.Create(dirSecurity);

                try
                {
                    var fileInfo = new FileInfo(settings.FileName);

                    // FileMode.Create replaces any existing contents; FileShare.Read lets readers
                    // open the file while it is being written.
                    using (FileStream file = new FileStream(settings.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 1024, FileOptions.None))
                    {
                        var writerSettings = new XmlWriterSettings();
                        writerSettings.Indent = true;

                        using (var writer = XmlWriter.Create(file, writerSettings))
                        {
                            var serializer = new DataContractSerializer(typeof(T));
                            serializer.WriteObject(writer, settings);
                        }

                        // A fresh FileSecurity holding only the Everyone rule; failures are logged
                        // but not rethrown, so the written contents still count as saved.
                        FileSecurity fileSecurity = new FileSecurity();
                        fileSecurity.SetAccessRule(new FileSystemAccessRule(SidTranslator.EveryoneGroupName, FileSystemRights.FullControl, AccessControlType.Allow));

                        try
                        {
                            fileInfo.SetAccessControl(fileSecurity);
                        }
                        catch (Exception ex)
                        {
                            BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "SetAccessControl threw an exception during Save for file " + settings.FileName, ex);
                        }
                    }
                }
                catch (IOException ex)
                {
                    BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "Saving file " + settings.FileName, ex);
                }
            }
        }
    };
}
