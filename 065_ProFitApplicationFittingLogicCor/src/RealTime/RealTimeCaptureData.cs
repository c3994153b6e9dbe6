using ProFit.Framework.Components.Xml;
using ProFit.Framework.Utils;
using Shared.Framework.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// This class defines the individual Capture data set for a realtime session.  The data
    /// contained here is used to display a single curve on the RealTime FRP graphs.
    /// </summary>
    public class RealTimeCaptureData : IXmlTextSerializable
    {
        #region Local variables

        private const string TAGNAME_CAPTURE_DATA = "CaptureData";
        private const string TAGNAME_ID = "ID";
        private const string TAGNAME_TIMESTAMP = "TimeStamp";
        private const string TAGNAME_COLOR = "Color";
        private const string TAGNAME_LABEL = "Label";
        private const string TAGNAME_VISIBLE = "Visible";
        private const string TAGNAME_DATATYPE = "CurrentRealTimeDataType";
        private const string TAGNAME_CAPTURETYPE = "CaptureType";
        private const string TAGNAME_AVERAGEINPUTLEVELINDBSPL = "AverageInputLevelInDbSpl";
        private const string TAGNAME_XPOINTS = "XPoints";
        private const string TAGNAME_YPOINTLIST = "YPointList";
        private const string TAGNAME_YPOINTS = "YPoints";
        private const string TAGNAME_YAVERAGEPOINTS = "YAveragePoints";
        private const string TAGNAME_YMINIMUMPOINTS = "YMinimumPoints";
        private const string TAGNAME_YMAXIMUMPOINTS = "YMaximumPoints";
        private const string TAGNAME_XPOINTS_4_0 = "XPoints_4_0";
        private const string TAGNAME_YAVERAGEPOINTS_4_0 = "YAveragePoints_4_0";
        private const string TAGNAME_YMINIMUMPOINTS_4_0 = "YMinimumPoints_4_0";
        private const string TAGNAME_YMAXIMUMPOINTS_4_0 = "YMaximumPoints_4_0";

        private Dictionary<string, double[]> _DeserializedYPoints;

        /// <summary>
        /// Backing collection for data points.
        /// </summary>
        private List<RealTimeCaptureYDataPoints> _backingYDataPoints { get; } = new List<RealTimeCaptureYDataPoints>();

        /// <summary>
        /// Event handler for the several events that can be raised
        /// by this class.
        /// </summary>
        private WeakMulticastDelegate<CaptureVisibilityChangedEventHandler> _CaptureVisibilityChanged;

        /// <summary>
        /// Event handler for the several events that can be raised
        /// by this class.
        /// </summary>
        private WeakMulticastDelegate<EventHandler<CaptureHighlightedChangedEventArgs>> _CaptureHighlightedChanged;

        /// <summary>
        /// Event handler for the several events that can be raised
        /// by this class.
        /// </summary>
        private WeakMulticastDelegate<CaptureLabelChangedEventHandler> _CaptureLabelChanged;

        /// <summary>
        /// Event handler for the several events that can be raised
        /// by this class.
        /// </summary>
        private WeakMulticastDelegate<CurveColorChangedEventHandler> _CurveColorChanged;

        /// <summary>
        /// The color used to display this Capture on the RealTime FRP graphs.
        /// </summary>
        private Color _curveColor;

        /// <summary>
        /// The set of x axis data points that define the frequencies for this
        /// Capture.  This data would be the same for all Captures.
        /// </summary>
        private double[] _xDataPoints;

        private string _label = "";

        /// <summary>
        /// If set to true, this Capture should be displayed on the RealTime FRP
        /// graphs.
        /// </summary>
        private bool _visible;

        /// <summary>
        /// Flag used to determine if Capture should be highlighted relative to other Captures.
        /// </summary>
        private bool _highlighted;

        #endregion Local Variables

        /// <summary>
        /// Private constructor so this class cannot be instantiated
        /// without arguments.
        /// </summary>
        private RealTimeCaptureData() { }

        /// <summary>
        /// Constructor builds an empty RealTimeCaptureData object.
        /// </summary>
        /// <param name="id">Unique identifier for this CaptureData.</param>
        /// <param name="timeStamp">Time that this CaptureData was collected.</param>
        /// <param name="curveColor">Color used to draw the CaptureData curve on the RealTime FRP graphs.</param>
        public RealTimeCaptureData(Guid id, DateTime timeStamp, Color curveColor, RealTimeDataType realTimeDataType, CaptureType captureType)
        {
            ID = id;
            TimeStamp = timeStamp;
            _curveColor = curveColor;
            _visible = false;
            CurrentRealTimeDataType = realTimeDataType;
            CaptureType = captureType;
            AverageInputLevelInDbSpl = 0;
        }

        /// <summary>
        /// New constructor overload to allow deserialization of this object.
        /// </summary>
        /// <param name="reader">XMLTextReader after read of the header content.</param>
        public RealTimeCaptureData(XmlReader reader)
        {
            ReadXml(reader);
        }

        public void ReadXml(XmlReader reader)

        {
            if (reader.Name != TAGNAME_CAPTURE_DATA)
            {
                throw new SerializationException("This object cannot be deserialized from the XML provided.");
            }
            bool isContentRead = false;
            // The loop advances the reader itself except after a content read: ReadInnerXml
            // already leaves the reader on the node after the element, so reading again would skip
            // a sibling element.
            while (false == reader.EOF)
            {
                if (false == isContentRead)
                {
                    reader.Read();
                }
                isContentRead = false;
                // Reading past the closing CaptureData tag leaves the reader on the next node, so
                // a caller reading a list of captures can continue directly with the following
                // sibling.
                if (reader.Name == TAGNAME_CAPTURE_DATA && reader.NodeType == XmlNodeType.EndElement)
                {
                    reader.Read();
                    return;
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // A YPoints end tag is where the collected point arrays become one Y data set;
                    // other end tags fall through to the next read.
                    ReadEndXmlElement(reader.Name);
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    // Simple value elements and the YPoints start tag are handled first; only when
                    // none matches is the element tried as a point list whose inner XML must be
                    // consumed.
                    if (false == ReadXmlElement(reader))
                    {
                        if (ReadXmlElementContent(reader))
                        {
                            isContentRead = true;
                        }
                    }
                }
            }

            // Reached only if the document ends before the closing CaptureData tag; drops any
            // half-collected Y set so it is not kept past this read.
            if (_DeserializedYPoints != null)
            {
                _DeserializedYPoints.Clear();
                _DeserializedYPoints = null;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Points are always written in the comma-separated _4_0 form; the older XmlSerializer
            // form is only read, never written.
            writer.WriteStartElement(TAGNAME_CAPTURE_DATA);
            WriteElement(writer, TAGNAME_ID, ID.ToString());
            WriteElement(writer, TAGNAME_TIMESTAMP, TimeStamp.ToString(CultureInfo.InvariantCulture));
            // The colour is stored as a Win32 integer, so the alpha channel is not kept and a
            // saved colour reloads as opaque.
            WriteElement(writer, TAGNAME_COLOR, ColorTranslator.ToWin32(_curveColor).ToString(CultureInfo.InvariantCulture));
            WriteElement(writer, TAGNAME_LABEL, _label);
            WriteElement(writer, TAGNAME_VISIBLE, _visible.ToString(CultureInfo.InvariantCulture));
            WriteElement(writer, TAGNAME_DATATYPE, CurrentRealTimeDataType.ToString());
            WriteElement(writer, TAGNAME_CAPTURETYPE, CaptureType.ToString());
            WriteElement(writer, TAGNAME_AVERAGEINPUTLEVELINDBSPL, AverageInputLevelInDbSpl.ToString(CultureInfo.InvariantCulture));
            WritePointsAsElement_4_0(writer, TAGNAME_XPOINTS_4_0, _xDataPoints);

            writer.WriteStartElement(TAGNAME_YPOINTLIST);
            foreach (RealTimeCaptureYDataPoints yDataPoints in _backingYDataPoints)
            {
                writer.WriteStartElement(TAGNAME_YPOINTS);
                // YAveragePoints is written for every set; a set with a null average array fails
                // here while being enumerated.
                WritePointsAsElement_4_0(writer, TAGNAME_YAVERAGEPOINTS_4_0, yDataPoints.YAveragePoints);

                // Minimum and maximum are optional, and on reading a set is rebuilt only when it
                // has exactly one or all three arrays, so a set saved with only one of them is
                // dropped on reload.
                if (yDataPoints.YMinimumPoints != null)
                {
                    WritePointsAsElement_4_0(writer, TAGNAME_YMINIMUMPOINTS_4_0, yDataPoints.YMinimumPoints);
                }
                if (yDataPoints.YMaximumPoints != null)
                {
                    WritePointsAsElement_4_0(writer, TAGNAME_YMAXIMUMPOINTS_4_0, yDataPoints.YMaximumPoints);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private void WriteElement(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the older point format, a double array serialized by XmlSerializer and held as
        /// inner XML of the element.
        /// </summary>
        private double[] ReadPoints(string pointsAsXml)
        {
            XmlSerializer pointsSerializer = new XmlSerializer(typeof(double[]));
            StringReader stringReader = new StringReader(pointsAsXml);
            return pointsSerializer.Deserialize(stringReader) as double[];
        }

        private void WritePointsAsElement_4_0(XmlWriter writer, string name, double[] points)
        {
            writer.WriteStartElement(name);
            StringBuilder adobePointsToWrite = new StringBuilder();
            bool isFirstPoint = true;
            // A null array throws here, so XDataPoints must be set before WriteXml is called.
            foreach (double point in points)
            {
                if (false == isFirstPoint)
                {
                    // separate multiple point values with a comma.
                    adobePointsToWrite.Append(",");
                }
                // The "0.#" format keeps one decimal place at most, so 12.34 is written as 12.3
                // and -0.04 as -0; values are not stored at full precision.
                adobePointsToWrite.Append(point.ToString("0.#", CultureInfo.InvariantCulture));
                isFirstPoint = false;
            }
            // WriteRaw skips escaping, which holds here because invariant-culture digits, signs,
            // points and commas need none.
            writer.WriteRaw(adobePointsToWrite.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the comma-separated form written by WritePointsAsElement_4_0, for example
        /// "100,250.5,-3" gives {100, 250.5, -3}.
        /// </summary>
        private double[] ReadPoints_4_0(string pointsAsXml)
        {
            // An empty element yields one empty string, which double.Parse rejects, so an empty
            // point list cannot be read back.
            string[] pointsToRead = pointsAsXml.Split(',');
            List<double> pointsAsList = new List<double>();

            foreach (string point in pointsToRead)
            {
                pointsAsList.Add(double.Parse(point, CultureInfo.InvariantCulture));
            }

            return pointsAsList.ToArray();
        }

        private bool ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case TAGNAME_ID:
                    // ReadString consumes the element's text, so these cases return true to report
                    // the element fully handled.
                    ID = new Guid(reader.ReadString());
                    return true;
                case TAGNAME_TIMESTAMP:
                    TimeStamp = Convert.ToDateTime(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case TAGNAME_COLOR:
                    _curveColor = ColorTranslator.FromWin32(Convert.ToInt32(reader.ReadString(), CultureInfo.InvariantCulture));
                    return true;
                case TAGNAME_LABEL:
                    _label = reader.ReadString();
                    return true;
                case TAGNAME_VISIBLE:
                    _visible = Convert.ToBoolean(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case TAGNAME_DATATYPE:
                    CurrentRealTimeDataType = (RealTimeDataType)Enum.Parse(typeof(RealTimeDataType), reader.ReadString());
                    return true;
                case TAGNAME_CAPTURETYPE:
                    CaptureType = (CaptureType)Enum.Parse(typeof(CaptureType), reader.ReadString());
                    return true;
                case TAGNAME_AVERAGEINPUTLEVELINDBSPL:
                    AverageInputLevelInDbSpl = Convert.ToDouble(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                // A YPoints start tag begins a new Y set; the dictionary collects its average,
                // minimum and maximum arrays until the matching end tag.
                case TAGNAME_YPOINTS:
                    if (_DeserializedYPoints == null)
                    {
                        _DeserializedYPoints = new Dictionary<string, double[]>();
                    }

                    _DeserializedYPoints.Clear();
                    return true;
            }

            return false;
        }

        private bool ReadXmlElementContent(XmlReader reader)
        {
            switch (reader.Name)
            {
                case TAGNAME_XPOINTS:
                    _xDataPoints = ReadPoints(reader.ReadInnerXml());
                    return true;
                case TAGNAME_YAVERAGEPOINTS:
                    // These cases assume a YPoints start tag came first; outside one the
                    // dictionary is null and Add throws, and a repeated tag within one set throws
                    // on the duplicate key.
                    _DeserializedYPoints.Add(TAGNAME_YAVERAGEPOINTS, ReadPoints(reader.ReadInnerXml()));
                    return true;
                case TAGNAME_YMINIMUMPOINTS:
                    _DeserializedYPoints.Add(TAGNAME_YMINIMUMPOINTS, ReadPoints(reader.ReadInnerXml()));
                    return true;
                case TAGNAME_YMAXIMUMPOINTS:
                    _DeserializedYPoints.Add(TAGNAME_YMAXIMUMPOINTS, ReadPoints(reader.ReadInnerXml()));
                    return true;
                case TAGNAME_XPOINTS_4_0:
                    _xDataPoints = ReadPoints_4_0(reader.ReadInnerXml());
                    return true;
                case TAGNAME_YAVERAGEPOINTS_4_0:
                    // Old and _4_0 tags share the same keys so ReadEndXmlElement builds a set the
                    // same way whichever format was read.
                    _DeserializedYPoints.Add(TAGNAME_YAVERAGEPOINTS, ReadPoints_4_0(reader.ReadInnerXml()));
                    return true;
                case TAGNAME_YMINIMUMPOINTS_4_0:
                    _DeserializedYPoints.Add(TAGNAME_YMINIMUMPOINTS, ReadPoints_4_0(reader.ReadInnerXml()));
                    return true;
                case TAGNAME_YMAXIMUMPOINTS_4_0:
                    _DeserializedYPoints.Add(TAGNAME_YMAXIMUMPOINTS, ReadPoints_4_0(reader.ReadInnerXml()));
                    return true;
            }

            return false;
        }

        private void ReadEndXmlElement(string elementName)
        {
            if (elementName == TAGNAME_YPOINTS
                && _DeserializedYPoints != null)
            {
                // Only one array (average only) or three (average, minimum, maximum) form a valid
                // set; any other count discards the collected arrays without error.
                if (_DeserializedYPoints.Count == 1)
                {
                    RealTimeCaptureYDataPoints yDataPoints = new RealTimeCaptureYDataPoints(_DeserializedYPoints[TAGNAME_YAVERAGEPOINTS]);
                    _backingYDataPoints.Add(yDataPoints);
                }
                else if (_DeserializedYPoints.Count == 3)
                {
                    RealTimeCaptureYDataPoints yDataPoints = new RealTimeCaptureYDataPoints(
                                        _DeserializedYPoints[TAGNAME_YAVERAGEPOINTS],
                                        _DeserializedYPoints[TAGNAME_YMINIMUMPOINTS],
                                        _DeserializedYPoints[TAGNAME_YMAXIMUMPOINTS]);
                    _backingYDataPoints.Add(yDataPoints);
                }

                // Cleared and set to null so the next YPoints start tag begins from an empty
                // dictionary.
                _DeserializedYPoints.Clear();
                _DeserializedYPoints = null;
            }
        }

        /// <summary>
        /// If the visibility of this Capture changes on the Front-End, this
        /// event is raised to propagate this change to the client.
        /// </summary>
        [WeakEvent("_CaptureVisibilityChanged")]
        public event CaptureVisibilityChangedEventHandler CaptureVisibilityChanged
        {
            // The WeakMulticastDelegate helper backs each event, so add and remove go through it
            // rather than a plain delegate field.
            add { WeakMulticastDelegate<CaptureVisibilityChangedEventHandler>.Add(ref _CaptureVisibilityChanged, value); }
            remove { WeakMulticastDelegate<CaptureVisibilityChangedEventHandler>.Remove(ref _CaptureVisibilityChanged, value); }
        }

        /// <summary>
        /// This event is fired when the highlight state for this capture changes.
        /// </summary>
        [WeakEvent("_CaptureHighlightedChanged")]
        public event EventHandler<CaptureHighlightedChangedEventArgs> CaptureHighlightedChanged
        {
            add { WeakMulticastDelegate<EventHandler<CaptureHighlightedChangedEventArgs>>.Add(ref _CaptureHighlightedChanged, value); }
            remove { WeakMulticastDelegate<EventHandler<CaptureHighlightedChangedEventArgs>>.Remove(ref _CaptureHighlightedChanged, value); }
        }

        /// <summary>
        /// If the label of this Capture changes on the Front-End, this
        /// event is raised to propagate this change to the client.
        /// </summary>
        [WeakEvent("_CaptureLabelChanged")]
        public event CaptureLabelChangedEventHandler CaptureLabelChanged
        {
            add { WeakMulticastDelegate<CaptureLabelChangedEventHandler>.Add(ref _CaptureLabelChanged, value); }
            remove { WeakMulticastDelegate<CaptureLabelChangedEventHandler>.Remove(ref _CaptureLabelChanged, value); }
        }

        /// <summary>
        /// If the color of this Capture changes on the Front-End, this
        /// event is raised to propagate this change to the client.
        /// </summary>
        [WeakEvent("_CurveColorChanged")]
        public event CurveColorChangedEventHandler CurveColorChanged
        {
            add { WeakMulticastDelegate<CurveColorChangedEventHandler>.Add(ref _CurveColorChanged, value); }
            remove { WeakMulticastDelegate<CurveColorChangedEventHandler>.Remove(ref _CurveColorChanged, value); }
        }

        /// <summary>
        /// Function adds a set of Y data points to this Capture object.  The count
        /// of data points in the YDataPoints parameter must equal the count of data
        /// points in the XDataPoints property.
        /// </summary>
        /// <param name="YDataPoints">Set of Y data points for this Capture.</param>
        public void AddYDataPoints(RealTimeCaptureYDataPoints YDataPoints)
        {
            // A null set, or one with no average points, is ignored silently rather than rejected.
            if (YDataPoints == null || YDataPoints.YAveragePoints == null)
            {
                return;
            }

            // is new y data set same length?
            if (_xDataPoints != null
                && YDataPoints.YAveragePoints != null
                && _xDataPoints.Length != YDataPoints.YAveragePoints.Length)
            {
                throw new ArgumentException("Count of data points not equal to existing X data points count", "YDataPoints");
            }
            // are x data and y data same length?
            if (_backingYDataPoints.Any()
                && _backingYDataPoints[0] != null
                && _backingYDataPoints[0].YAveragePoints != null
                && _backingYDataPoints[0].YAveragePoints.Length != YDataPoints.YAveragePoints.Length)
            {
                throw new ArgumentException("Count of data points not equal to existing Y data points count", "YDataPoints");
            }

            _backingYDataPoints.Add(YDataPoints);
        }

        public RealTimeCaptureYDataPoints GetYDataPoints(int index)
        {
            // Only the upper bound is checked here; a negative index is rejected by the list
            // indexer instead.
            if (index >= _backingYDataPoints.Count)
            {
                throw new ArgumentOutOfRangeException("index", "must be < " + _backingYDataPoints.Count.ToString(CultureInfo.InvariantCulture));
            }

            return _backingYDataPoints[index];
        }

        public List<RealTimeCaptureYDataPoints> YDataPointsList
        {
            get { return _backingYDataPoints; }
            // Clears and refills the backing list rather than replacing it, so references handed
            // out by the getter stay valid.
            private set { _backingYDataPoints.Clear(); _backingYDataPoints.AddRange(value); }
        }

        public RealTimeDataType CurrentRealTimeDataType { get; private set; }

        public Guid ID { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public Color CurveColor
        {
            get { return _curveColor; }
            set
            {
                // An unchanged colour raises no event; Color equality compares the stored ARGB
                // value and whether it is a named colour.
                if (Equals(_curveColor, value))
                {
                    return;
                }
                _curveColor = value;
                _CurveColorChanged?.Invoke(this, new CurveColorChangedEventArgs(_curveColor));
            }
        }

        public double[] XDataPoints
        {
            get
            {
                return _xDataPoints;
            }

            set
            {
                // are x data and y data same length?
                if (_backingYDataPoints.Count > 0
                    && _backingYDataPoints[0].YAveragePoints.Length != value.Length)
                {
                    throw new ArgumentException("Count of data points not equal to existing Y data points count", "XDataPoints");
                }
                _xDataPoints = value;
            }
        }

        /// <summary>
        /// Property returns the count of Y data points sets in this Capture.
        /// </summary>
        public int YDataPointCount
        {
            get
            {
                return _backingYDataPoints.Count;
            }
        }

        /// <summary>
        /// Property gets and sets the average input level in dB for this Capture.
        /// </summary>
        public double AverageInputLevelInDbSpl { get; internal set; }

        /// <summary>
        ///  Property is used to store the statistcal (i.e, age/hearing loss-based) average input level.
        ///  This property is only set when programming with the "Input Level-Adjusted Target" option,
        ///  which allows the level-based avergae input level to be calculated that was not used for
        ///  programming.
        /// </summary>
        public double StatisticalAverageInputLevelInDbSpl { get; internal set; }

        /// <summary>
        /// The label shown for this Capture.
        /// </summary>
        public string Label
        {
            get { return _label; }
            set
            {
                // Setting the same label again raises no CaptureLabelChanged event.
                if (Equals(_label, value))
                {
                    return;
                }
                _label = value;
                _CaptureLabelChanged?.Invoke(this, new CaptureLabelChangedEventArgs(_label));
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // Events fire only on an actual change, so listeners do not redraw for repeated
                // assignments of the same value.
                if (_visible == value)
                {
                    return;
                }
                _visible = value;
                _CaptureVisibilityChanged?.Invoke(this, new CaptureVisibilityChangedEventArgs(_visible));
            }
        }

        /// <summary>
        /// The Highlight flag can be set to true to provide contrast between
        /// different displayed RealTime FRP curves when multiple Captures are
        /// displayed at once.
        /// </summary>
        public bool Highlighted
        {
            get { return _highlighted; }
            set
            {
                if (_highlighted == value)
                {
                    return;
                }
                _highlighted = value;
                _CaptureHighlightedChanged?.Invoke(this, new CaptureHighlightedChangedEventArgs(_highlighted));
            }
        }

        public CaptureType CaptureType { get; private set; }

        public delegate void CaptureLabelChangedEventHandler(object sender, CaptureLabelChangedEventArgs e);

        public delegate void CaptureVisibilityChangedEventHandler(object sender, CaptureVisibilityChangedEventArgs e);

        public delegate void CurveColorChangedEventHandler(object sender, CurveColorChangedEventArgs e);
    }
}
