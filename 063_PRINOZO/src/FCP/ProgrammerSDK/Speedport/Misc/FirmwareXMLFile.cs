/*
 * Loads the SpeedPortFirmware.xml descriptor from a given folder and reads the firmware package's
 * description fields and release binary name from it. The constructor loads the XML document once
 * and throws at once if the file is missing, so every reader afterwards can rely on m_FileDocument
 * being set. Title, Product, FirmwareVersion and CreationDate share GetDescriptionAttribute, which
 * returns the text of an XPath-selected node. ReleaseBinaryFilename uses GetFilenameAttribute and
 * then checks that the named binary exists in the same folder. Lookup failures surface as a
 * MissingEntryException or MissingFileException that is logged before it is thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Handles reading the firmware definition file.
    /// </summary>
	internal class FirmwareXMLFile
	{


        #region CLASS FIELDS

        //XML String Constants
        internal const string SpeedPortProgrammerFirmwareFile = "SpeedPortFirmware.xml";
        /// <summary>
        /// XPath expressions evaluated against the loaded document. Each one is used with
        /// SelectSingleNode, so only the first matching node counts and any later duplicates are
        /// ignored.
        /// </summary>
        internal const string SpeedPortProgrammerFirmwareFileTitle = "//./Firmware/Description/Title";
        internal const string SpeedPortProgrammerFirmwareFileProduct = "//./Firmware/Description/Product";
        internal const string SpeedPortProgrammerFirmwareFileVersion = "//./Firmware/Description/Version";
        internal const string SpeedPortProgrammerFirmwareFileCreateDate = "//./Firmware/Description/CreateDate";
        internal const string SpeedPortProgrammerFirmwareFileReleaseBinary = "//./Firmware/ReleaseBinary";
        /// <summary>
        /// Attribute on the ReleaseBinary element that holds the binary's file name, resolved
        /// against the descriptor folder.
        /// </summary>
        internal const string FileNameAttribute = "Filename";
        /// <summary>
        /// Set only by the constructor, which throws when the file is missing or cannot be loaded,
        /// so it is non-null for any constructed instance.
        /// </summary>
        private XmlDocument m_FileDocument;
        /// <summary>
        /// Folder given to the constructor, reused by ReleaseBinaryFilename to locate the binary
        /// next to the descriptor.
        /// </summary>
        private string _path = string.Empty;

        #endregion // End of FIELDS
		
        #region METHODS

        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }

        private const string myClassName = "FirmwareXMLFile";

		#region Constructor / Destructor

        /// <summary>
        /// Constructor which read the firmware definition file.
        /// </summary>
        /// <param name="searchPath">Path to the firmware definition file</param>
		public FirmwareXMLFile(string searchPath)
		{
            // Rejects null or empty input before Path.Combine, so an empty path never resolves the
            // descriptor against the current directory.
            if (string.IsNullOrEmpty(searchPath))
            {
                throw new ArgumentException("searchPath must not be empty or null");
            }
            _path = searchPath;

			//Verify file and load if it exists
			string SpeedPortProgrammerFirmwareFile = System.IO.Path.Combine(_path, FirmwareXMLFile.SpeedPortProgrammerFirmwareFile);
			if(File.Exists(SpeedPortProgrammerFirmwareFile))
			{
				m_FileDocument = new XmlDocument();
				// Malformed XML makes Load throw. That exception is not caught here and reaches
				// the caller unchanged.
				m_FileDocument.Load(SpeedPortProgrammerFirmwareFile);
			}
			else
			{
                Logger.Instance.Log(ClassName, myClassName, "Missing firmware file -> " + SpeedPortProgrammerFirmwareFile);
                MissingFileException ex = new MissingFileException("Missing firmware file: " + SpeedPortProgrammerFirmwareFile);
				Logger.Instance.Log(ClassName, myClassName, ex);
				// The exception is logged before it is thrown, so the log records the full missing
				// path even if the caller swallows the exception.
				throw ex;
			}
		}

		#endregion

		#region Public Interface Methods

        /// <summary>
        /// Read the firmware package title
        /// </summary>
        /// <returns>Firmware package title</returns>
		public string Title()
		{
			string returnString = null;

            Logger.Instance.Log(ClassName, "Title", "ENTER");

			//From the Firmware file get the description Title
			try
			{
				// A null result means the node is absent. An element that is present but empty
				// returns an empty string and is accepted.
				returnString = this.GetDescriptionAttribute(FirmwareXMLFile.SpeedPortProgrammerFirmwareFileTitle);

				if(returnString != null)
				{
                    Logger.Instance.Log(ClassName, "Title", "Title Entry -> " + returnString.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
                    Logger.Instance.Log(ClassName, "Title", "Title entry missing");
                    MissingEntryException ex = new MissingEntryException("Title entry missing");
                    Logger.Instance.Log(ClassName, "Title", ex);
					// This throw lands in the catch below, so the caller receives a second
					// MissingEntryException that wraps this one as its inner exception.
					throw ex;
				}
			} 
			catch(Exception ex)
			{
                // Any failure inside the try, including the XPath evaluation, is reported as a
                // missing Title entry with the cause kept as the inner exception.
                Logger.Instance.Log(ClassName, "Title", "Title entry missing");
                MissingEntryException exception = new MissingEntryException("Title entry missing", ex);
                Logger.Instance.Log(ClassName, "Title", exception);
                throw exception;
			}

            Logger.Instance.Log(ClassName, "Title", "EXIT");
			return returnString;
		}

        /// <summary>
        /// Read the expected hearing aid software product type
        /// </summary>
        /// <returns>Hearing aid software product type</returns>
		public string Product()
		{
            string returnString = null;

            Logger.Instance.Log(ClassName, "Product", "ENTER");

			//From the Firmware file get the description Product
            try
			{
				// Same lookup and wrapping as Title: an absent node or any error ends as a
				// MissingEntryException with the original exception inside it.
				returnString = this.GetDescriptionAttribute(FirmwareXMLFile.SpeedPortProgrammerFirmwareFileProduct);

				if(returnString != null)
				{
                    Logger.Instance.Log(ClassName, "Product", "Product Entry -> " + returnString.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
                    Logger.Instance.Log(ClassName, "Product", "Product entry missing");
                    MissingEntryException ex = new MissingEntryException("Product entry missing");
                    Logger.Instance.Log(ClassName, "Product", ex);
					throw ex;
				}
			} 
			catch(Exception ex)
			{
                Logger.Instance.Log(ClassName, "Product", "Product entry missing");
                MissingEntryException exception = new MissingEntryException("Product entry missing", ex);
                Logger.Instance.Log(ClassName, "Product", exception);
                throw exception;
			}

            Logger.Instance.Log(ClassName, "Product", "EXIT");
			return returnString;
		}

        /// <summary>
        /// Read the package firmware version
        /// </summary>
        /// <returns>Package firmware version</returns>
		public string FirmwareVersion()
		{
            string returnString = null;

			//From the Firmware file get the description Version
            try
			{
				// Follows the same lookup and wrapping pattern as Title but writes no ENTER or
				// EXIT log lines.
				returnString = this.GetDescriptionAttribute(FirmwareXMLFile.SpeedPortProgrammerFirmwareFileVersion);

				if(returnString != null)
				{
                    Logger.Instance.Log(ClassName, "FirmwareVersion", "Version -> " + returnString.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
                    Logger.Instance.Log(ClassName, "FirmwareVersion", "Version entry missing");
                    MissingEntryException ex = new MissingEntryException("Version entry missing");
                    Logger.Instance.Log(ClassName, "FirmwareVersion", ex);
					throw ex;
				}
			} 
			catch(Exception ex)
			{
                Logger.Instance.Log(ClassName, "FirmwareVersion", "Version entry missing");
                MissingEntryException exception = new MissingEntryException("Version entry missing", ex);
                Logger.Instance.Log(ClassName, "FirmwareVersion", exception);
                throw exception;
			}

			return returnString;
		}

        /// <summary>
        /// Read the creation date of the firmware package release
        /// </summary>
        /// <returns>Firmware package release creation date</returns>
		public string CreationDate()
		{
            string returnString = null;

            Logger.Instance.Log(ClassName, "CreationDate", "ENTER");

			//From the Firmware file get the description CreateDate
            try
			{
				// Same pattern again. The CreateDate text is returned as a raw string and is not
				// parsed into a date.
				returnString = this.GetDescriptionAttribute(FirmwareXMLFile.SpeedPortProgrammerFirmwareFileCreateDate);

				if(returnString != null)
				{
                    Logger.Instance.Log(ClassName, "CreationDate", "CreationDate -> " + returnString.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
                    Logger.Instance.Log(ClassName, "CreationDate", "CreateData entry missing");
                    MissingEntryException ex = new MissingEntryException("CreateData entry missing");
                    Logger.Instance.Log(ClassName, "CreationDate", ex);
					throw ex;
				}
			} 
			catch(Exception ex)
			{
                Logger.Instance.Log(ClassName, "CreationDate", "CreateData entry missing");
                MissingEntryException exception = new MissingEntryException("CreateData entry missing", ex);
                Logger.Instance.Log(ClassName, "CreationDate", exception);
                throw exception;
			}

            Logger.Instance.Log(ClassName, "CreationDate", "EXIT");
			return returnString;
		}

        /// <summary>
        /// Read the release binary filename
        /// </summary>
        /// <returns>Release binary filename</returns>
		public string ReleaseBinaryFilename()
		{
            // Joins the folder and the Filename attribute with a literal backslash rather than
            // Path.Combine. Lookup errors from GetFilenameAttribute propagate as
            // MissingEntryException before the existence check runs.
            string returnString = _path + @"\" + GetFilenameAttribute(FirmwareXMLFile.SpeedPortProgrammerFirmwareFileReleaseBinary, FirmwareXMLFile.FileNameAttribute);

            // Only existence is checked here; the binary is not opened or validated.
            if (!System.IO.File.Exists(returnString))
            {
                Logger.Instance.Log(ClassName, "ReleaseBinaryFilename", "Missing firmware file -> " + returnString.ToString(CultureInfo.InvariantCulture));
                MissingFileException ex = new MissingFileException("Missing firmware file: " + returnString.ToString(CultureInfo.InvariantCulture));
                Logger.Instance.Log(ClassName, "ReleaseBinaryFilename", ex);
                throw ex;
            }

            Logger.Instance.Log(ClassName, "ReleaseBinaryFilename", "EXIT");
            return returnString;
        }
        #endregion

        #region Private Class Helper Functions

        /// <summary>
        /// Returns the node's InnerText, which concatenates all descendant text, or null when the
        /// XPath matches nothing. It never throws for a missing node and leaves that decision to
        /// the public readers.
        /// </summary>
        private string GetDescriptionAttribute(string nodeName)
        {
            string retString = null;

            Logger.Instance.Log(ClassName, "GetDescriptionAttribute", "ENTER");
            XmlNode xmlnode = m_FileDocument.SelectSingleNode(nodeName.ToString(CultureInfo.InvariantCulture));
            if (xmlnode != null)
            {
                retString = xmlnode.InnerText;
                Logger.Instance.Log(ClassName, "GetDescriptionAttribute", "Attribute Value -> " + retString.ToString(CultureInfo.InvariantCulture));
            }
            Logger.Instance.Log(ClassName, "GetDescriptionAttribute", "EXIT");

            return retString;
        }

        /// <summary>
        /// Reads the filename attribute with the given name from the node
        /// </summary>
        /// <param name="nodeName">Name of the node</param>
        /// <param name="attribute">Name of the attribute</param>
        /// <returns>Filename Value</returns>
        private string GetFilenameAttribute(string nodeName, string attribute)
        {
            string retString = null;

            Logger.Instance.Log(ClassName, "GetFilenameAttribute", "ENTER");

            try
            {
                XmlNode xmlnode = m_FileDocument.SelectSingleNode(nodeName.ToString(CultureInfo.InvariantCulture));
                if (xmlnode != null)
                {
                    // The attribute indexer yields null when the attribute is absent, so reading
                    // Value then throws NullReferenceException, and the catch below turns that
                    // into a MissingEntryException too.
                    retString = xmlnode.Attributes[attribute.ToString(CultureInfo.InvariantCulture)].Value;
                    Logger.Instance.Log(ClassName, "GetFilenameAttribute", "Attribute Value -> " + retString.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    Logger.Instance.Log(ClassName, "GetFilenameAttribute", "ReleaseBinary entry missing");
                    MissingEntryException ex = new MissingEntryException("ReleaseBinary entry missing");
                    Logger.Instance.Log(ClassName, "GetFilenameAttribute", ex);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // A missing node and a missing attribute both end here, so the message reads
                // ReleaseBinary entry missing in either case; the inner exception tells them
                // apart.
                Logger.Instance.Log(ClassName, "GetFilenameAttribute", "ReleaseBinary entry missing");
                MissingEntryException exception = new MissingEntryException("ReleaseBinary entry missing", ex);
                Logger.Instance.Log(ClassName, "GetFilenameAttribute", exception);
                throw exception;
            }

            Logger.Instance.Log(ClassName, "GetFilenameAttribute", "EXIT");
            return retString;
        }

        #endregion

        #endregion // METHODS
	}
}
