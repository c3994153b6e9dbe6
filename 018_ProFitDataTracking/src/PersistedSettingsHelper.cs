/*
 * Reads and writes settings objects of type T as XML, keyed by their FileName. Load creates and
 * saves defaults when the file is missing. It retries while the file is locked, and falls back to
 * defaults on any other failure. Save grants full control to the world SID on the folder and the
 * file.
 */
namespace ProFit.DataTracking;

using System;

using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;

public class PersistedSettingsHelper<T> where T : IPersistedSettings
{
    /// <summary>
    /// A static field in a generic class is separate for each T, so settings types that share a
    /// file do not share this lock.
    /// </summary>
    private static readonly object SyncLock = new();

    /// <summary>
    /// T needs a public parameterless constructor, which both Activator.CreateInstance and
    /// XmlSerializer require.
    /// </summary>
    public static T Load(string fileName)
    {
        T settings = default(T);

        if (File.Exists(fileName))
        {
            lock (SyncLock)
            {
                DateTime start = DateTime.Now;
                bool brokeOut = false;
                // While Save in another process holds the file open for writing, this Read-sharing
                // open fails with IOException. The loop then retries every 100 ms, for about 200
                // attempts over 20 seconds, before giving up.
                do
                {
                    try
                    {
                        //  http://social.msdn.microsoft.com/Forums/en-US/StandardDotNetDataProvidersver2/thread/1f02dadc-cbc4-41e7-88fc-80c01b81ce8a
                        using (FileStream stream = new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            XmlSerializer deserializer = new(typeof(T));
                            settings = (T)deserializer.Deserialize(stream);
                            // FileName is set after deserializing so that a later Save writes back
                            // to the path that was loaded.
                            settings.FileName = fileName;
                            brokeOut = true;
                        }
                    }
                    catch (IOException ex)
                    {
                        // if two copies of ProFit are open, we may get a file not found at the same time
                        if (DateTime.Now - start >= TimeSpan.FromSeconds(20))
                        {
                            // unexplainable failure, start over with default settings
                            TrackData.ExceptionOccured(ex);
                            // Fallback defaults are returned without being saved, so the
                            // unreadable file stays on disk unchanged.
                            settings = (T)Activator.CreateInstance(typeof(T));
                            settings.FileName = fileName;
                            brokeOut = true;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (Exception ex)
                    {
                        TrackData.ExceptionOccured(ex);
                        settings = (T)Activator.CreateInstance(typeof(T));
                        settings.FileName = fileName;
                        brokeOut = true;
                    }
                }
                while (!brokeOut);
            }
        }
        else
        {
            settings = (T)Activator.CreateInstance(typeof(T));
            settings.FileName = fileName;
            // Save takes the same lock, and lock is reentrant, so calling it outside the lock here
            // is also fine.
            Save(settings);
        }

        return settings;
    }

    public static void Save(IPersistedSettings settings)
    {
        lock (SyncLock)
        {
            DirectoryInfo dir = new(Path.GetDirectoryName(settings.FileName));

            // Directory work happens before the try, so failures here propagate to the caller.
            DirectorySecurity directorySecurity = dir.Exists ? dir.GetAccessControl() : new DirectorySecurity();
            SecurityIdentifier worldSID = new(WellKnownSidType.WorldSid, null);
            directorySecurity.AddAccessRule(new FileSystemAccessRule(worldSID, FileSystemRights.FullControl, AccessControlType.Allow));
            dir.Create(directorySecurity);
            try
            {
                // FileMode.Create truncates an existing file; FileShare.Read lets readers open it
                // but not other writers.
                using (FileStream stream = new(settings.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 1024, FileOptions.None))
                {
                    XmlSerializer serializer = new(typeof(T));
                    serializer.Serialize(stream, settings);
                }

                // https://www.codeproject.com/Articles/168216/Changing-File-Permissions-with-NET
                FileSecurity fileSecurity = new();
                fileSecurity.AddAccessRule(new FileSystemAccessRule(worldSID, FileSystemRights.FullControl, AccessControlType.Allow));
                FileInfo fInfo = new(settings.FileName);
                try
                {
                    // A failure to set the file's access rules is only recorded; the settings file
                    // stays written.
                    fInfo.SetAccessControl(fileSecurity);
                }
                catch (Exception ex) // winXp does not allow to change the security of a file
                {
                    TrackData.ExceptionOccured(ex);
                }
            }
            catch (Exception ex)
            {
                TrackData.ExceptionOccured(ex);
            }
        }
    }
}
