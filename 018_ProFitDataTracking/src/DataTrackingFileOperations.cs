using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using PRINOZO.Common.Encryption;
#if HAVE_PROFITFRAMEWORK
using ProFit.Framework.Components;
#else
using Common.ComponentFramework.Logging;
#endif


namespace ProFit.DataTracking
{
    /// <summary>
    /// Methods that access SupportFiles folder and stores various data
    /// </summary>
    public class DataTrackingFileOperations
    {
        private const string PassPhrase = @"<PASSPHRASE>";
        public static string LogFileName = string.Empty;
        private static Encryptor encryptor = DataEncryptor.GetEncryptor(EncryptionType.AesWithCbc256);
        private static object lockobject = new object();
        internal static bool DecryptOutput = false;
        private const string DATA_TRACKING = "SupportFiles";
        public static string LocalApplicationDataDirectory;

        internal static void WriteXMLToLogFile(IList<string> loggedData)
        {
            if (DecryptOutput)
                WriteXMLLogFile(loggedData);
            else
                WriteXMLLogFileEncrypted(loggedData);
        }

        private static void WriteXMLLogFileEncrypted(IList<string> loggedData)
        {

                string outputFileName;

                string filePath = Path.Combine(LocalApplicationDataDirectory, DATA_TRACKING);
                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);

                outputFileName = GetCurrentLogFileName();

                lock (lockobject)
                {
                    using (FileStream aFile = new FileStream(outputFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter outfile = new StreamWriter(aFile))
                        {
                            // Seek to right spot to start writing new data
                            if (10 > outfile.BaseStream.Length)
                            {
                                string xmlStartTag1 = "<?xml version=\"1.0\" standalone=\"yes\"?>";
                                byte[] xmlStartTag1Encoded = encryptor.Encrypt(Encoding.UTF8.GetBytes(xmlStartTag1),PassPhrase);
                                outfile.WriteLine(Convert.ToBase64String(xmlStartTag1Encoded));
                                xmlStartTag1 = string.Format(CultureInfo.InvariantCulture, "<{0}>", "R");
                                string res = Convert.ToBase64String(encryptor.Encrypt(Encoding.UTF8.GetBytes(xmlStartTag1),PassPhrase));
                                outfile.WriteLine(res);
                            }

                            if ((60 < outfile.BaseStream.Length) && outfile.BaseStream.CanSeek == true)
                            {
                                int endLine = GetEndLine(true).Length + 2;
                                outfile.BaseStream.Seek(0 - endLine, SeekOrigin.End);
                            }


                            foreach (string data in loggedData)
                            {
                                byte[] textAsBytes = Encoding.UTF8.GetBytes(data);
                                string encryptedString = Convert.ToBase64String(encryptor.Encrypt(textAsBytes,PassPhrase));
                                outfile.WriteLine(encryptedString);

                            }

                            string endline = GetEndLine(true);
                            GetDecryptedString(endline);
                                outfile.WriteLine(endline);

                            outfile.Flush();
                        }
                    }
                }
    
        }

        private static string GetEndLine(bool encrypt)
        {
            string end = string.Format(CultureInfo.InvariantCulture, "</{0}>", "R");
            if (encrypt)
            {
                byte[] outputbytes = Encoding.UTF8.GetBytes(end);
                return Convert.ToBase64String(encryptor.Encrypt(outputbytes,PassPhrase));
            }
            return end;
        }

        private static string GetDecryptedString(string endline)
        {
            byte[] outputbytes = Convert.FromBase64String(endline.RemoveNewLineCharacters());
            var temp = encryptor.Decrypt(outputbytes,PassPhrase);
            return (Encoding.UTF8.GetString(temp));
        }

        internal static string ReadXMLLogFileEncrypted(string filePath)
        {
            StringBuilder sb = new StringBuilder();
            using (StreamReader sr = File.OpenText(filePath))
            {
                string s = null;
                if(sr.BaseStream.Length > 0)
                {
                    s = sr.ReadLine();
                    Debug.WriteLine("Line Read: "+ s);
                    while (s != null)
                    {
                        s = s.RemoveNewLineCharacters();
                        byte[] decoded = Convert.FromBase64String(s);
                        string temp = Encoding.UTF8.GetString(encryptor.Decrypt(decoded, PassPhrase));
                        sb.AppendLine(temp);
                        Debug.WriteLine(temp);
                        s = sr.ReadLine();
                        Debug.WriteLine("Line Read: "+ s);
                    }

                }
                else
                {
                    sb.Append("File Empty!");
                }                 
            }
            return sb.ToString(); 

        }

        /// <summary>
        /// Existing Unencrypted logging mode
        /// </summary>
        private static void WriteXMLLogFile(IList<string> loggedData)
        {

            string outputFileName;

            string filePath = Path.Combine(LocalApplicationDataDirectory, DATA_TRACKING);
            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            outputFileName = GetCurrentLogFileName();

            lock (lockobject)
            {
                FileStream aFile = new FileStream(outputFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                using (StreamWriter outfile = new StreamWriter(aFile))
                {
                    // Seek to right spot to start writing new data
                    if (10 > outfile.BaseStream.Length)
                    {
                        outfile.WriteLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
                        outfile.WriteLine(string.Format(CultureInfo.InvariantCulture, "<{0}>", "R"));
                    }

                    if ((60 < outfile.BaseStream.Length) && outfile.BaseStream.CanSeek == true)
                    {
                        int endLine = GetEndLine(!TrackData.DecryptOutput).Length + 2;
                        outfile.BaseStream.Seek(0 - endLine, SeekOrigin.End);
                    }


                    foreach (string data in loggedData)
                    {
                        outfile.WriteLine(data);
                    }

                    string xmlStartTag2 = GetEndLine(!TrackData.DecryptOutput);
                    outfile.WriteLine(xmlStartTag2);

                    outfile.Flush();
                }
                aFile.Close();
            }
        }

        /// <summary>
        /// Removes data tracking files that have not been created in last daysBack number of daysBack
        /// </summary>
        /// <param name="daysBack"></param>
        public static void CleanUpLogFiles(TimeSpan daysBack)
        {
            DateTime purgeTime = DateTime.Now.Subtract(daysBack);

            if (!Directory.Exists(Path.Combine(LocalApplicationDataDirectory, DATA_TRACKING)))
                return;

            string[] logFiles = Directory.GetFiles(Path.Combine(LocalApplicationDataDirectory, DATA_TRACKING));

            for (int index = 0; index < logFiles.Length; index++)
            {
                if (purgeTime > File.GetCreationTime(logFiles[index]))
                    File.Delete(logFiles[index]);
            }
        }

        private static string GetDumpPath(string fileNamePrefix, string fileExtension)
        {
            if (!string.Empty.Equals(LogFileName))
                return Path.Combine(LocalApplicationDataDirectory, LogFileName);
            else
                return Path.Combine(LocalApplicationDataDirectory, string.Format(CultureInfo.InvariantCulture, "{0}{1}.{2}",
                    fileNamePrefix, DateTime.Now.ToString("MMddyyyy", CultureInfo.InvariantCulture), fileExtension));
        }

        private static string GetInstrumentDumpPath(string fileNamePrefix, string fileExtension)
        {
            int count = 0;
            string filePath = Path.Combine(LocalApplicationDataDirectory,
                string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}.{3}", fileNamePrefix,
                DateTime.Now.ToString("MMddyyyy", CultureInfo.InvariantCulture), count, fileExtension));

            while (File.Exists(filePath))
            {
                count++;
                filePath = Path.Combine(LocalApplicationDataDirectory,
                string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}.{3}", fileNamePrefix,
                DateTime.Now.ToString("MMddyyyy", CultureInfo.InvariantCulture), count, fileExtension));
            }
            return filePath;            
        }

        internal static void WriteInstrument(string XML, bool startFitting, bool left)
        {
            string ss = startFitting? "_start" : "_end";
            string ll = left ? "_left" : "_right";
            string stagesFile = string.Format(CultureInfo.InvariantCulture, "\\InstrumentBlob{0}{1}", ll, ss);

            lock (lockobject)
            {
                string instrumentDirectory = Path.Combine(LocalApplicationDataDirectory, DATA_TRACKING);
                if (!Directory.Exists(instrumentDirectory))
                    Directory.CreateDirectory(instrumentDirectory);

                FileStream aFile2 = new FileStream(GetInstrumentDumpPath(DATA_TRACKING + stagesFile, "xml"), FileMode.CreateNew, FileAccess.Write, FileShare.None);

                byte[] bytes = Encoding.UTF8.GetBytes(XML);

                // Write the string.
                aFile2.Write(bytes, 0, bytes.Length);
                aFile2.Close();
            }
        }

        private static string GetCurrentLogFileName()
        {
            return GetDumpPath(("SupportFiles" + @"\") + Environment.MachineName + "_PF_", "dat");
        }
    }
}
