/*
 * Converts one side of a fitting to and from a custom XML element, and rebuilds the hearing-aid
 * controller from it only when needed. Before saving, StoreObjectsToSerialize copies the chosen
 * side's controller and related values into the Deserialized* properties. WriteXml then serializes
 * the controller to a string and writes it as CDATA alongside those values. On load, ReadXml
 * clears state, checks the root's Assembly attribute, and hands each child element to
 * ReadXmlElement, which fills the same properties but keeps the controller only as its serialized
 * string. The controller and compatibility data are rebuilt from that string on first access and
 * cached, and those getters throw UnableToDeserializeFittingException when the string is absent or
 * cannot be parsed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Components.Xml;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using ProFit.Framework.Utils;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Knows how to serialize and deserialize the ProFit fitting.    
    /// </summary>
    public class FittingStateSerializer : IFittingStateSerializer, IXmlTextSerializable
    {
        #region constants
        /// <summary>
        /// Element names written by WriteXml and matched by ReadXmlElement, each with the pfsnetui
        /// prefix that WriteXml declares on the root element; changing a value stops files saved
        /// under the old name from being read back into that property.
        /// </summary>
        private const string TAGNAME_FITTING_SESSION_DATA = "pfsnetui:FittingSessionData";
        private const string TAGNAME_FITTING_SOFTWARE_VERSION = "pfsnetui:FittingSoftwareVersion";
        private const string TAGNAME_FITTING_ID = "pfsnetui:FittingId";
        private const string TAGNAME_MARKETED_HEARING_AID_CONTROLLER = "pfsnetui:MarketedHearingAidController";
        private const string TAGNAME_BINAURAL_FITTING = "pfsnetui:BinauralFitting";
        private const string TAGNAME_AUDIOGRAM_MODE = "pfsnetui:AudiogramMode";
        private const string TAGNAME_WAS_SIDE_ORIGINALLY_LIVE = "pfsnetui:WasSideOriginallyLive";
        private const string TAGNAME_CROSDEVICETYPE = "pfsnetui:CrosDeviceType";
        private const string TAGNAME_FIRMWARECONFIG = "pfsnetui:FirmwareConfig";
        private const string TAGNAME_CAPTURED_REALTIME_DATA = "pfsnetui:CapturedRealTimeData";
        private const string TAGNAME_FITTING_COMMENTS = "pfsnetui:FittingComments";
        private const string TAGNAME_FIRMWARE_VERSION = "pfsnetui:FirmwareVersion";
        private const string TAGNAME_RIC_CABLE_SIZE = "pfsnetui:RicCableSize";
        private const string TAGNAME_AUTOFITDATA = "pfsnetui:AutoFitData";
        private const string TAGNAME_REM_GRAPH_IMAGE = "pfsnetui:REMGraph";
        private const string TAGNAME_REM_LEGEND_IMAGE = "pfsnetui:REMLegend";
        /// <summary>
        /// Message of the SerializationException that ReadXml throws when the root lacks the
        /// Assembly attribute or resolves to a different type.
        /// </summary>
        private const string XML_ERROR = "Error in XML during serialization / deserialization of your fitting";

        private const string SERIALIZED_AUDIOGRAM_DATASET_NAME = "FittingAudiogram";

        /// <summary>
        /// Attribute on the root element that ReadXml reads the assembly name from before it
        /// resolves the target type.
        /// </summary>
        private const string ASSEMBLY = "Assembly";
        #endregion

        #region privates
        /// <summary>
        /// Controller to write, or the one rebuilt from _serializedMHAC. It is null after
        /// ResetDeserializedData until StoreObjectsToSerialize or DeserializeHAC sets it, and a
        /// non-null value makes DeserializeHAC return at once.
        /// </summary>
        private IMarketedHearingAidController _DeserializedMHAC;
        /// <summary>
        /// Controller as serialized text, produced by WriteXml from _DeserializedMHAC or read from
        /// the CDATA section by ReadXmlElement; it is the only input that DeserializeHAC and
        /// LoadCompatibilityData parse.
        /// </summary>
        private string _serializedMHAC;
        /// <summary>
        /// Cached compatibility data, filled either as a side effect of DeserializeHAC or by
        /// LoadCompatibilityData.
        /// </summary>
        private IVirtualHearingAidCompatibilityData _compatibilityData;
        /// <summary>
        /// Set when LoadCompatibilityData fails, so that CompatibilityData stops retrying and
        /// returns null afterwards; a successful DeserializeHAC clears it.
        /// </summary>
        private bool _cannotDeserializeCompatibilityData;
        /// <summary>
        /// True once a controller is stored or parsed; cleared by ResetDeserializedData and by a
        /// failed parse in DeserializeHAC.
        /// </summary>
        private bool _hacIsValid;
        #endregion

        /// <summary>
        /// Gets the Audiogram mode that was deserialized.
        /// </summary>
        public AudiogramMode DeserializedAudiogramMode { get; private set; } = AudiogramMode.EnableAllSystemsMode;

        /// <summary>
        /// Captures one side for a later WriteXml by copying values into the same properties that
        /// ReadXml fills. The side must be Left or Right, and its context must be non-null with
        /// IsValidContext; otherwise ngContextToSave stays null and ThrowIfNull throws before any
        /// property changes.
        /// </summary>
        public void StoreObjectsToSerialize(FittingModel fittingStateToSerialize, Side sideToSerialize)
        {
            SideContext ngContextToSave = null;
            switch(sideToSerialize)
            {
                case Side.Left:
                    if(fittingStateToSerialize.LeftContext != null && fittingStateToSerialize.LeftContext.IsValidContext)
                    {
                        ngContextToSave = fittingStateToSerialize.LeftContext;
                    }
                    break;

                case Side.Right:
                    if(fittingStateToSerialize.RightContext != null && fittingStateToSerialize.RightContext.IsValidContext)
                    {
                        ngContextToSave = fittingStateToSerialize.RightContext;
                    }
                    break;
            }
            ngContextToSave.ThrowIfNull(nameof(ngContextToSave));

            // The version recorded is the running application's display version, not any version
            // read earlier.
            DeserializedFittingSoftwareVersion = VersionNumberProvider.Instance.ProFitDisplayVersion;
            DeserializedFittingId = fittingStateToSerialize.FittingId;
            // Storing the controller object here lets WriteXml skip DeserializeHAC, and setting
            // _hacIsValid next makes HacIsValid report true without parsing anything.
            _DeserializedMHAC = ngContextToSave.MarketedHearingAidController;

            _hacIsValid = true;
            // Either LeftContext or RightContext may be null when only one side is saved.
            DeserializedBinauralFitting = fittingStateToSerialize.LeftContext != null && fittingStateToSerialize.LeftContext.IsValidContext
                                          && fittingStateToSerialize.RightContext != null && fittingStateToSerialize.RightContext.IsValidContext;
            DeserializedWasSideOriginallyLive = ngContextToSave.WasSideOriginallyLive;
            // The audiogram, audiogram mode, captured real-time data and comments come from the
            // whole fitting's data manager for this side, not from the side context.
            DeserializedAudiogram = fittingStateToSerialize.FittingDataManager.AudiogramForSide(sideToSerialize);
            DeserializedAudiogramMode = fittingStateToSerialize.FittingDataManager.GetMainAudiogramMode(sideToSerialize);
            DeserializedCapturedRealTimeData = fittingStateToSerialize.FittingDataManager.RealTimeCaptureManager.CompositeDataCollection;
            DeserializedFittingComments = fittingStateToSerialize.FittingComments;
            DeserializedCrosType = ngContextToSave.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType;

            DeserializedFirmwareConfigurationVersion = ngContextToSave.VirtualHearingAid.FirmwareConfigurationVersion;

            // Firmware version and RIC cable size come from this side's instrument; a null cable
            // size later makes WriteXml leave out that element.
            DeserializedFirmwareVersion = fittingStateToSerialize.FittingDataManager.Instruments[sideToSerialize].FirmwareVersion;

            DeserializedRicCableSize = fittingStateToSerialize.FittingDataManager.Instruments[sideToSerialize].ReceiverChangeSideManager.RicCableSize;

            // Auto-fit session data is created for this side now, and WriteXml writes it only when
            // it is non-null.
            DeserializedAutoFitOperationSessionData = fittingStateToSerialize.FittingDataManager.AutoFitManager.CreateSessionData(sideToSerialize);

            // Store the autoreal images for reports if the have it, but don't create it!
            if(OfficeSystemRoot.Instance.SupportsFastData && new GeneralTabUserPreferencesFacade().SaveFastData)
            {
                string graphpath;
                string legendpath;
                // The images are read only when fast data is supported, the preference allows it,
                // and paths exist for the current instrument state. Otherwise both image
                // properties keep their previous values, and WriteXml leaves out whichever one is
                // null.
                if(fittingStateToSerialize.FittingDataManager.Instruments[sideToSerialize].AutoRealEarMeasurementDataManager.TryGetGraphAndLegendPathsForCurrentInstrumentState(out graphpath, out legendpath, true))
                {
                    DeserializedAutoRealEarGraphImage = File.ReadAllBytes(graphpath);
                    DeserializedAutoRealEarLegendImage = File.ReadAllBytes(legendpath);
                }
            }
        }

        #region Implementation of IXmlTextSerializable

        /// <summary>
        /// Writes one FittingSessionData element whose children wrap their text in a value element,
        /// the shape that ReadSubValueElementString expects. ReadXmlElement dispatches on element
        /// names, so it does not depend on the order of the children.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // After ReadXml only the controller string exists, so the controller is rebuilt here;
            // DeserializeHAC throws UnableToDeserializeFittingException when that string is empty
            // or fails to parse.
            if(_DeserializedMHAC == null)
            {
                // This happens when we are saving a fitting at the export point
                DeserializeHAC();
                // If we are saving a set with a valid HAC, deserialized it.
                if(!_hacIsValid)
                {
                    return;
                }

                // If we have a valid HAC but have not deserialized it, we've got a fringe case, barf.
                if(_DeserializedMHAC == null)
                {
                    throw new Exception("FittingStateSerializer has nothing to write -- Fringe Case?");
                }
            }

            LogInstrument("Saved Session Aid", _DeserializedMHAC);

            // The controller is serialized again on every write, replacing any string kept from
            // ReadXml.
            FittingSessionSerializer fittingSessionSerializer = new FittingSessionSerializer(new XmlSerializationStrategy(), null);
            _serializedMHAC = fittingSessionSerializer.SerializeToString(_DeserializedMHAC);

            writer.WriteStartElement(TAGNAME_FITTING_SESSION_DATA);
            // The prefix used in every element name is declared here on the root, so the root has
            // to be written before any child.
            writer.WriteAttributeString("version", "1.0");
            writer.WriteAttributeString("xmlns:pfsnetui", "uri:zenrovio.com");

            writer.WriteStartElement(TAGNAME_FITTING_SOFTWARE_VERSION);
            writer.WriteElementString("value", DeserializedFittingSoftwareVersion);
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_FITTING_ID);
            writer.WriteElementString("value", DeserializedFittingId.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_MARKETED_HEARING_AID_CONTROLLER);
            // CDATA keeps the serialized controller text from being escaped, and ReadXmlElement
            // takes it back with ReadString.
            writer.WriteCData(_serializedMHAC);
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_AUDIOGRAM_MODE);
            // The enum is stored by name, for example EnableAllSystemsMode, and read back with
            // Enum.Parse, which falls back to EnableAllSystemsMode when the name is unknown.
            writer.WriteElementString("value", Enum.GetName(typeof(AudiogramMode), DeserializedAudiogramMode));
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_BINAURAL_FITTING);
            // InvariantCulture yields True or False, which matches the exact comparison with True
            // on read.
            writer.WriteElementString("value", DeserializedBinauralFitting.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_WAS_SIDE_ORIGINALLY_LIVE);
            writer.WriteElementString("value", DeserializedWasSideOriginallyLive.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_CROSDEVICETYPE);
            // Stored by enum name; on read, an unknown name makes Enum.Parse throw, and
            // ReadXmlElement logs that exception and rethrows it.
            writer.WriteElementString("value", DeserializedCrosType.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_FIRMWARECONFIG);
            // This text goes back through FirmwareConfigurationVersion.Parse on read.
            writer.WriteElementString("value", DeserializedFirmwareConfigurationVersion.String);
            writer.WriteEndElement();

            writer.WriteStartElement(TAGNAME_FIRMWARE_VERSION);
            // A null firmware version writes an empty value, which the reader turns back into
            // null.
            writer.WriteElementString("value", DeserializedFirmwareVersion?.ToString());
            writer.WriteEndElement();

            // When there is no size, no element is written at all, so a reader keeps whatever
            // cable size it held before.
            if(DeserializedRicCableSize.HasValue)
            {
                writer.WriteStartElement(TAGNAME_RIC_CABLE_SIZE);
                writer.WriteElementString("value", DeserializedRicCableSize.Value.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            if(DeserializedAutoFitOperationSessionData != null)
            {
                DeserializedAutoFitOperationSessionData.WriteXml(writer);
            }

            // The real-time collection writes its own children inside this wrapper, and
            // ReadXmlElement steps into the wrapper before handing the reader to the collection.
            writer.WriteStartElement(TAGNAME_CAPTURED_REALTIME_DATA);
            DeserializedCapturedRealTimeData.WriteXml(writer);
            writer.WriteEndElement();

            if(DeserializedAutoRealEarGraphImage != null)
            {
                writer.WriteStartElement(TAGNAME_REM_GRAPH_IMAGE);
                // Image bytes are stored as Base64 text and decoded with Convert.FromBase64String
                // on read.
                writer.WriteString(Convert.ToBase64String(DeserializedAutoRealEarGraphImage));
                writer.WriteEndElement();
            }

            if(DeserializedAutoRealEarLegendImage != null)
            {
                writer.WriteStartElement(TAGNAME_REM_LEGEND_IMAGE);
                writer.WriteString(Convert.ToBase64String(DeserializedAutoRealEarLegendImage));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Handles the one element the reader is on, choosing the case by its qualified name
        /// including the prefix; names not listed are ignored. Any exception is logged with its
        /// message and stack trace and then rethrown unchanged.
        /// </summary>
        public void ReadXmlElement(XmlReader reader)
        {
            try
            {
                switch(reader.Name)
                {
                    case TAGNAME_FITTING_SOFTWARE_VERSION:
                        DeserializedFittingSoftwareVersion = ReadSubValueElementString(reader, "value");
                        break;

                    case TAGNAME_FITTING_ID:
                        // new Guid throws on malformed text, which ends the whole read through the
                        // catch below.
                        DeserializedFittingId = new Guid(ReadSubValueElementString(reader, "value"));
                        break;

                    case TAGNAME_MARKETED_HEARING_AID_CONTROLLER:
                        // ReadString returns the CDATA content as plain text; parsing it into a
                        // controller waits until DeserializedMHAC, HacIsValid or WriteXml needs
                        // it.
                        _serializedMHAC = reader.ReadString();
                        break;

                    case TAGNAME_BINAURAL_FITTING:
                        DeserializedBinauralFitting = (ReadSubValueElementString(reader, "value") == "True");
                        break;

                    case TAGNAME_AUDIOGRAM_MODE:
                        try
                        {
                            DeserializedAudiogramMode =
                                (AudiogramMode)Enum.Parse(typeof(AudiogramMode), ReadSubValueElementString(reader, "value"));
                        }
                        // For compatibility with older fitting files
                        catch(Exception)
                        {
                            DeserializedAudiogramMode = AudiogramMode.EnableAllSystemsMode;
                        }
                        break;

                    case TAGNAME_WAS_SIDE_ORIGINALLY_LIVE:
                        DeserializedWasSideOriginallyLive = (ReadSubValueElementString(reader, "value") == "True");
                        break;

                    case TAGNAME_CROSDEVICETYPE:
                        DeserializedCrosType =
                            (CrosDeviceType)Enum.Parse(typeof(CrosDeviceType), ReadSubValueElementString(reader, "value"));
                        break;

                    case TAGNAME_FIRMWARECONFIG:
                        string config = ReadSubValueElementString(reader, "value");
                        DeserializedFirmwareConfigurationVersion = FirmwareConfigurationVersion.Parse(config);
                        break;

                    case TAGNAME_FITTING_COMMENTS:
                        DeserializedFittingComments = ReadSubValueElementString(reader, "value");
                        break;

                    case TAGNAME_FIRMWARE_VERSION:
                        string firmwareVerion = ReadSubValueElementString(reader, "value");
                        // Blank or whitespace text, as written for a null version, gives null
                        // instead of a parse error.
                        DeserializedFirmwareVersion = !string.IsNullOrWhiteSpace(firmwareVerion)
                            ? FirmwareVersion.Parse(firmwareVerion)
                            : null;
                        break;

                    case TAGNAME_RIC_CABLE_SIZE:
                        // Text that does not parse as a cable size is skipped, and the property
                        // keeps whatever value it already had.
                        if(Int32.TryParse(ReadSubValueElementString(reader, "value"), out int cableSize))
                        {
                            DeserializedRicCableSize = cableSize;
                        }
                        break;

                    case TAGNAME_AUTOFITDATA:
                        // ReadSubtree limits the auto-fit reader to this element; if TryReadXml
                        // fails, the property is left as it was.
                        if(MonauralAutoFitOperationSessionData.TryReadXml(reader.ReadSubtree(), out var readAutoFitData))
                        {
                            DeserializedAutoFitOperationSessionData = readAutoFitData;
                        }
                        break;

                    case TAGNAME_CAPTURED_REALTIME_DATA:
                        // A fresh collection replaces any earlier one before reading, so if Read
                        // returns false the collection stays empty.
                        DeserializedCapturedRealTimeData = new RealTimeCaptureCollection();
                        if(!reader.Read()) { break; } // Move from the element name to the element.
                        DeserializedCapturedRealTimeData.ReadXml(reader);
                        break;

                    case TAGNAME_REM_GRAPH_IMAGE:
                        DeserializedAutoRealEarGraphImage = Convert.FromBase64String(reader.ReadString());
                        break;

                    case TAGNAME_REM_LEGEND_IMAGE:
                        DeserializedAutoRealEarLegendImage = Convert.FromBase64String(reader.ReadString());
                        break;

                    // The root element itself reaches this method from the loop in ReadXml and
                    // carries no data of its own.
                    case TAGNAME_FITTING_SESSION_DATA:
                        break;
                }
            }
            catch(Exception e)
            {
                BasicLogManager.GetLogger(typeof(FittingStateSerializer)).Error(
                    FormattableString.Invariant($"Error in ReadElement during fitting deserialization. {e.Message} {e.StackTrace}"),
                    null);
                throw;
            }
        }

        /// <summary>
        /// Moves the reader forward node by node until it reaches a node named nodeName, such as
        /// value inside a wrapper element, and returns its text through ReadString. The check
        /// throws SerializationException only when that node is neither a start element nor an
        /// element node.
        /// </summary>
        private string ReadSubValueElementString(XmlReader reader, string nodeName)
        {
            while(reader.Name != nodeName)
            {
                reader.Read();
            }

            if(!reader.IsStartElement() && reader.NodeType != XmlNodeType.Element)
            {
                throw new SerializationException(FormattableString.Invariant($"Invalid node type, or not a start element during ReadSubValueElementString: IsStartElement-{ reader.IsStartElement() } NodeType-{ reader.NodeType }"));
            }

            return reader.ReadString();
        }

        /// <summary>
        /// Moves the reader forward until it sits on a CDATA node.
        /// </summary>
        private void ReadThroughCDATA(XmlReader reader)
        {
            while(reader.NodeType != XmlNodeType.CDATA)
            {
                reader.Read();
            }
        }

        /// <summary>
        /// Does the same positioning as ReadSubValueElementString but leaves the reader on the
        /// named element without reading its content.
        /// </summary>
        private void ReadThroughElementWithName(XmlReader reader, string nodeName)
        {
            while(reader.Name != nodeName)
            {
                reader.Read();
            }

            if(!reader.IsStartElement() && reader.NodeType != XmlNodeType.Element)
            {
                throw new SerializationException(FormattableString.Invariant($"Invalid node type, or not a start element during ReadSubValueElementString: IsStartElement-{ reader.IsStartElement() } NodeType-{ reader.NodeType }"));
            }
        }

        /// <summary>
        /// Reads this serializer's root element. The reader must be on that root, and the root's
        /// name plus its Assembly attribute must resolve through XmlTextSerializer.ResolveType to
        /// this class; otherwise SerializationException is thrown before any child is read.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Clearing first drops the cached controller and the values reset there, so a file
            // that lacks those elements does not report them from an earlier read or store.
            ResetDeserializedData();

            // The name is captured before MoveToAttribute, because after that call reader.Name is
            // the attribute's name.
            string serializerRootElementName = reader.Name;

            if(!reader.MoveToAttribute(ASSEMBLY))
            {
                throw new SerializationException(XML_ERROR);
            }

            // Verify that it deserializes to the right type
            string assemblyName = reader.Value;
            // Name pairs added with XmlTextSerializer.AddTypeResolution, as in
            // OfficeSystemTypeResolver, can map an older type name to this class for this
            // comparison.
            if(this.GetType() != XmlTextSerializer.ResolveType(assemblyName, serializerRootElementName))
            {
                throw new SerializationException(XML_ERROR);
            }

            // If we're already at the end element, we're done with this serializer. There is nothing to deserialize. Otherwise, we iterate over every child node.

            while(!reader.EOF)
            {
                // Each pass moves one node forward; the first Read moves off the Assembly
                // attribute to the root's first child.
                reader.Read();

                if(reader.Name == serializerRootElementName && reader.NodeType == XmlNodeType.EndElement)
                {
                    // Stepping past the closing root tag leaves the reader on the next node for
                    // whatever caller goes on reading.
                    reader.Read();
                    break;
                }

                if(reader.NodeType == XmlNodeType.Element)
                {
                    // Only element nodes are dispatched; text, whitespace and the end tags of
                    // children are passed over by this loop.
                    ReadXmlElement(reader);
                }
            }
        }

        public string DeserializedFittingSoftwareVersion { get; private set; }

        public Guid DeserializedFittingId { get; private set; }

        /// <summary>
        /// Parses _serializedMHAC on first access and caches the result, throwing
        /// UnableToDeserializeFittingException when no string was read or it cannot be parsed.
        /// </summary>
        public IMarketedHearingAidController DeserializedMHAC
        {
            get
            {
                DeserializeHAC();
                return _DeserializedMHAC;
            }
        }

        /// <summary>
        /// Raw controller text as last read or written; it is null until ReadXml meets the
        /// controller element or WriteXml runs.
        /// </summary>
        public string SerializedDORMEREX2FittingSession => _serializedMHAC;

        /// <summary>
        /// Rebuilds the controller from _serializedMHAC unless one is already cached. A successful
        /// parse sets _hacIsValid, registers the instrument with FirstReadTracker and logs it. It
        /// also replaces DeserializedAudiogram with the one for the controller's own side and fills
        /// the compatibility data cache from the same virtual hearing aid. A failed parse clears
        /// _hacIsValid and wraps the error, with the original as inner exception.
        /// </summary>
        private void DeserializeHAC()
        {
            if(_DeserializedMHAC != null) { return; }

            IVirtualHearingAid virtualHearingAid = null;

            if(!string.IsNullOrEmpty(_serializedMHAC))
            {
                try
                {
                    FittingSessionSerializer dormerexSessionSerializer = new FittingSessionSerializer(new XmlSerializationStrategy(), null);
                    byte[] sessionBytes = Encoding.UTF8.GetBytes(_serializedMHAC);
                    using(MemoryStream stream = new MemoryStream(sessionBytes))
                    {
                        // Parsing needs a hearing-aid factory, patient data from the current birth
                        // date and gender, and target preferences from two integer user
                        // preferences, so the result depends on the current environment as well as
                        // on the string.
                        IMarketedHearingAidController mhac =
                            dormerexSessionSerializer.Deserialize(stream,
                                                             VhaUtils.CreateVhaFactory(TeldeLiaDataPath.CommonInstance, NGDataUtils.RepositoryContainer),
                                                             new PatientData(BirthDateManager.GetBirthDate(false), GenderManager.GetGender()
                                                             ),
                                                             new TargetPreferences(
                                                                 UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.EarSelectDefaultChan1),                                                                 UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.MainDefaultChan1))
                                                                 ,
                                                             TeldeLiaDataPath.CommonInstance
                                                             );

                        _DeserializedMHAC = mhac;
                        _hacIsValid = true;

                        FirstReadTracker.RegisterInstrumentBeingReadOrOpened(MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(mhac.MarketedHearingAidConfigurationKey, NGDataUtils.RepositoryContainer), NGDataUtils.GetCatalogId());

                        LogInstrument("Retrieved Session Aid", _DeserializedMHAC);

                        virtualHearingAid = mhac.HearingAidController.VirtualHearingAid;
                        // The side is taken from the controller's own fitting configuration, so
                        // the audiogram matches the stored side.
                        var side = virtualHearingAid.GetComponent<IFittingConfigurationFeature>().Side.Position.AsEnum();
                        DeserializedAudiogram = virtualHearingAid.GetComponent<IPatientInformationFeature>().GetAudiogramForSide(side);
                    }
                }
                catch(Exception e)
                {
                    _hacIsValid = false;
                    throw new UnableToDeserializeFittingException("FittingSessionSerializer Failed to deserialize HAC string: " + e.Message, e);
                }
            }
            else
            {
                throw new UnableToDeserializeFittingException("No HAC found in serialization");
            }

            virtualHearingAid = virtualHearingAid ?? _DeserializedMHAC.HearingAidController.VirtualHearingAid;

            var hearingAidConfiguration = virtualHearingAid.HearingAidConfiguration;
            var firmwareVersion = virtualHearingAid.FirmwareConfigurationVersion;
            // Fit depth is null when the acoustic options feature or its fit depth is missing, and
            // SCIF permission defaults to false when the fitting configuration feature is absent.
            var fitDepth = virtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.AcousticOptions.IAcousticOptionsFeature>()?.FitDepth?.Position;
            var isScifAllowed = virtualHearingAid.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed;
            _compatibilityData = new VirtualHearingAidCompatibilityData(
                hearingAidConfiguration, firmwareVersion, fitDepth, isScifAllowed ?? false);

            // A full parse succeeded, so any earlier failure flag from LoadCompatibilityData no
            // longer applies.
            _cannotDeserializeCompatibilityData = false;
        }

        /// <summary>
        /// Returns the cached compatibility data and loads it on first access unless an earlier
        /// load failed. After such a failure it returns null, and it also returns null when no
        /// controller string exists.
        /// </summary>
        public IVirtualHearingAidCompatibilityData CompatibilityData
        {
            get
            {
                if(_compatibilityData == null && !_cannotDeserializeCompatibilityData)
                {
                    LoadCompatibilityData();
                }

                return _compatibilityData;
            }
        }

        /// <summary>
        /// Asks the session serializer only for compatibility data instead of building a full
        /// controller, so none of DeserializeHAC's registration, logging or audiogram updates
        /// happen. A failure sets _cannotDeserializeCompatibilityData before throwing, so the
        /// exception surfaces once and later calls get null.
        /// </summary>
        private void LoadCompatibilityData()
        {
            if(String.IsNullOrEmpty(_serializedMHAC) && _compatibilityData == null)
            {
                return;
            }

            if(_compatibilityData != null || _cannotDeserializeCompatibilityData)
            {
                return;
            }

            if(!String.IsNullOrEmpty(_serializedMHAC))
            {
                try
                {
                    FittingSessionSerializer dormerexSessionSerializer =
                        new FittingSessionSerializer(new XmlSerializationStrategy(), null);

                    using(var stream = new MemoryStream(Encoding.UTF8.GetBytes(_serializedMHAC)))
                    {
                        _compatibilityData = dormerexSessionSerializer.GetVirtualHearingAidCompatibilityData(
                            stream,
                            VhaUtils.CreateVhaFactory(TeldeLiaDataPath.CommonInstance, NGDataUtils.RepositoryContainer));
                    }
                }
                catch(Exception e)
                {
                    _cannotDeserializeCompatibilityData = true;
                    throw new UnableToDeserializeFittingException("FittingSessionSerializer Failed to get compatibility data from HAC string: " + e.Message);
                }
            }
            else
            {
                throw new UnableToDeserializeFittingException("No HAC found in serialization");
            }
        }

        public CrosDeviceType DeserializedCrosType { get; private set; }

        public FirmwareConfigurationVersion DeserializedFirmwareConfigurationVersion { get; private set; }

        public IAudiogram DeserializedAudiogram { get; private set; }

        /// <summary>
        /// Reading the formula goes through DeserializedMHAC, so it can trigger the full parse and
        /// its exceptions.
        /// </summary>
        public FittingFormulaName DeserializedFittingFormula
        {
            get
            {
                return DeserializedMHAC.HearingAidController.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().FittingFormula.Position;
            }
        }
        public bool DeserializedBinauralFitting { get; private set; }

        /// <summary>
        /// Called at the start of ReadXml. The audiogram mode is set to Undefined here rather than
        /// to its initial EnableAllSystemsMode, so a file without that element reads back as
        /// Undefined.
        /// </summary>
        private void ResetDeserializedData()
        {
            DeserializedFittingId = Guid.Empty;
            DeserializedAudiogram = null;
            DeserializedAudiogramMode = AudiogramMode.Undefined;
            _DeserializedMHAC = null;
            _hacIsValid = false;
            DeserializedWasSideOriginallyLive = false;
            DeserializedFirmwareConfigurationVersion = null;
            DeserializedCrosType = CrosDeviceType.Unspecified;
            DeserializedAutoRealEarGraphImage = null;
            DeserializedAutoRealEarLegendImage = null;
        }

        /// <summary>
        /// Forces the parse, so a missing or unreadable controller string makes this getter throw
        /// UnableToDeserializeFittingException rather than return false; after a store or a
        /// successful parse it returns true.
        /// </summary>
        public bool HacIsValid
        {
            get
            {
                DeserializeHAC();
                return _hacIsValid;
            }
        }

        #endregion

        public bool DeserializedWasSideOriginallyLive { get; private set; }
        public RealTimeCaptureCollection DeserializedCapturedRealTimeData { get; private set; }
        public FirmwareVersion DeserializedFirmwareVersion { get; private set; }
        public int? DeserializedRicCableSize { get; private set; }
        public string DeserializedFittingComments { get; private set; }

        public MonauralAutoFitOperationSessionData DeserializedAutoFitOperationSessionData { get; private set; }
        public byte[] DeserializedAutoRealEarGraphImage { get; private set; }
        public byte[] DeserializedAutoRealEarLegendImage { get; private set; }

        /// <summary>
        /// Writes a detail-level log block headed by the category and side, holding the
        /// configuration, firmware configuration and fitting progress of the controller's virtual
        /// hearing aid.
        /// </summary>
        private void LogInstrument(string category, IMarketedHearingAidController mhac)
        {
            var logger = Logger.Common();
            var feature = mhac.HearingAidController.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
            var config = mhac.HearingAidController.VirtualHearingAid.HearingAidConfiguration;

            using(var block = logger.CreateBlock(
                LogLevel.Detail,
                category,
                FormattableString.Invariant($"{category}, Side: {config.Side}").MakeSummaryString()))
            {
                HearingAidInfoLogger.LogHearingAidConfiguration(
                    config,
                    includeSide: true,
                    fwConfig: mhac.HearingAidController.VirtualHearingAid.FirmwareConfigurationVersion,
                    logMessage: block.AppendLine,
                    fittingProgress: feature.FittingProgress);
            }
        }
    }
}
