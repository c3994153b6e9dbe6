/*
 * Loads and saves a settings object of type T as indented XML through DataContractSerializer, and
 * always returns a usable object whose FileName is set. Load retries a locked file for up to 20
 * seconds and falls back to a fresh default instance on any failure. A missing file produces a
 * default that is written to disk at once. Save creates the folder and file with a full-control
 * rule for the group named by SidTranslator.EveryoneGroupName.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Xml;
using ProFit.Framework.Components;

namespace ProFit.Resources.GlobalResources
{
    public static class PersistedSettingsHelper<T> where T : IPersistedSettings
    {
        /// <summary>
        /// Because this field is static in a generic class, each T gets its own lock, so different
        /// settings types do not block each other.
        /// </summary>
        private static object syncLock = new object();

        public static T Load(string fileName)
        {
            T persistedSettings = default(T);
            if (File.Exists(fileName))
            {
                // The lock is held through the whole retry loop, so a Save for the same T waits
                // until this load succeeds or gives up.
                lock (syncLock)
                {
                    DateTime now = DateTime.Now;
                    bool hasLoadedSettings = false;
                    do
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                using (XmlReader reader = XmlReader.Create(fs))
                                {
                                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                                    persistedSettings = (T)serializer.ReadObject(reader);
                                    persistedSettings.FileName = fileName;
                                    hasLoadedSettings = true;
                                }
                            }
                        }
                        catch (IOException ioe)
                        {
                            // The clock starts before the first attempt. With 100 ms sleeps, a
                            // file that stays locked is tried about 200 times before the fallback.
                            if (DateTime.Now - now < TimeSpan.FromSeconds(20))
                            {
                                System.Threading.Thread.Sleep(100);
                                // continue jumps to the while test, and hasLoadedSettings is still
                                // false, so the loop tries again.
                                continue;
                            }

                            BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "Loading file " + fileName, ioe);
                            persistedSettings = Activator.CreateInstance<T>();
                            persistedSettings.FileName = fileName;
                            hasLoadedSettings = true;
                        }
                        catch (Exception e)
                        {
                            // Failures other than IOException, such as malformed XML, are not
                            // retried. The file is left untouched and a default object is
                            // returned.
                            BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "Loading file " + fileName, e);
                            persistedSettings = Activator.CreateInstance<T>();
                            persistedSettings.FileName = fileName;
                            hasLoadedSettings = true;
                        }
                    } while (!hasLoadedSettings);
                }
            }
            else
            {
                persistedSettings = Activator.CreateInstance<T>();
                persistedSettings.FileName = fileName;
                // Writes the defaults so the next Load finds a file. This branch holds no lock,
                // and Save takes the lock itself.
                Save(persistedSettings);
            }

            return persistedSettings;
        }

        public static void Save(IPersistedSettings settings)
        {
            lock (syncLock)
            {
                string configFolder = Path.GetDirectoryName(settings.FileName);
                DirectorySecurity ds = new DirectorySecurity();
                ds.SetAccessRule(new FileSystemAccessRule(SidTranslator.EveryoneGroupName, FileSystemRights.FullControl, AccessControlType.Allow));

                new DirectoryInfo(configFolder).Create(ds);

                FileSecurity fs = new FileSecurity();
                fs.SetAccessRule(new FileSystemAccessRule(SidTranslator.EveryoneGroupName, FileSystemRights.FullControl, AccessControlType.Allow));

                try
                {
                    // FileMode.Create truncates an existing file, and FileShare.Read lets readers
                    // open it during the write. Only IOException is caught below, so access or
                    // serialization errors reach the caller.
                    using (FileStream fileStream = new FileInfo(settings.FileName).Create(FileMode.Create, FileSystemRights.FullControl, FileShare.Read, 1024, FileOptions.None, fs))
                    {
                        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                        xmlWriterSettings.Indent = true;

                        using (XmlWriter writer = XmlWriter.Create(fileStream, xmlWriterSettings))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                            serializer.WriteObject(writer, settings);
                        }
                    }
                }
                catch (IOException ioe)
                {
                    BasicLogManager.GetLogger(typeof(PersistedSettingsHelper<T>)).SwallowedExceptionDebug(1, "Saving file " + settings.FileName, ioe);
                }
            }
        }
    }
}
