/*
 * Combines a right-side and a left-side RealTimeCaptureData, either of which may be absent, into
 * one capture that the rest of the code treats as a single curve. Each public constructor fills
 * the pair, and the two that take data then call CompleteConstructionWithMemberData, which
 * validates the pair and subscribes to the label, visibility, curve-color and highlighted events
 * of each present side. Property getters read one representative side through GetDataToAccess,
 * while setters write every present side. Side events are re-raised from this object only when the
 * two sides agree. The object round-trips through a CompositeData XML element holding RightData
 * and LeftData children.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Xml;
using Shared.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingLogicCore.RealTime;

public class RealTimeCaptureCompositeData : PropertyChangedViewModel, IXmlTextSerializable
{
    public delegate void CaptureLabelChangedEventHandler(object sender, CaptureLabelChangedEventArgs e);
    public delegate void CaptureVisibilityChangedEventHandler(object sender, CaptureVisibilityChangedEventArgs e);
    public delegate void GraphicMouseEventHandler(object sender, GraphicMouseEventArgs e);

    /// <summary>
    /// Holds both sides; either Right or Left can be null, so members check for null before
    /// touching a side.
    /// </summary>
    private IPair<RealTimeCaptureData> _captureData = null;
    /// <summary>
    /// Subscriptions live in the WeakMulticastDelegate field named by the attribute, and the add
    /// and remove accessors go through that helper instead of a plain delegate field; the three
    /// events below follow the same pattern.
    /// </summary>
    [WeakEvent("_captureVisibilityChanged")]
    public event CaptureVisibilityChangedEventHandler CaptureVisibilityChanged
    {
        add { WeakMulticastDelegate<CaptureVisibilityChangedEventHandler>.Add(ref _captureVisibilityChanged, value); }
        remove { WeakMulticastDelegate<CaptureVisibilityChangedEventHandler>.Remove(ref _captureVisibilityChanged, value); }
    }
    private WeakMulticastDelegate<CaptureVisibilityChangedEventHandler> _captureVisibilityChanged = null;

    [WeakEvent("_captureLabelChanged")]
    public event CaptureLabelChangedEventHandler CaptureLabelChanged
    {
        add { WeakMulticastDelegate<CaptureLabelChangedEventHandler>.Add(ref _captureLabelChanged, value); }
        remove { WeakMulticastDelegate<CaptureLabelChangedEventHandler>.Remove(ref _captureLabelChanged, value); }
    }

    private WeakMulticastDelegate<CaptureLabelChangedEventHandler> _captureLabelChanged = null;

    [WeakEvent("_curveColorChanged")]
    public event EventHandler<CurveColorChangedEventArgs> CurveColorChanged
    {
        add { WeakMulticastDelegate<EventHandler<CurveColorChangedEventArgs>>.Add(ref _curveColorChanged, value); }
        remove { WeakMulticastDelegate<EventHandler<CurveColorChangedEventArgs>>.Remove(ref _curveColorChanged, value); }
    }

    private WeakMulticastDelegate<EventHandler<CurveColorChangedEventArgs>> _curveColorChanged = null;
    [WeakEvent("_mouseHoverEvent")]
    public event GraphicMouseEventHandler MouseHoverEvent
    {
        add { WeakMulticastDelegate<GraphicMouseEventHandler>.Add(ref _mouseHoverEvent, value); }
        remove { WeakMulticastDelegate<GraphicMouseEventHandler>.Remove(ref _mouseHoverEvent, value); }
    }
    private WeakMulticastDelegate<GraphicMouseEventHandler> _mouseHoverEvent = null;

    /// <summary>
    /// Lets an outside caller raise MouseHoverEvent for this capture; sender and args pass through
    /// unchanged, and nothing happens when there are no subscribers.
    /// </summary>
    public void FireMouseHoverEvent(object sender, GraphicMouseEventArgs args)
    {
        _mouseHoverEvent?.Invoke(sender, args);
    }

    /// <summary>
    /// Local tag names used to identify XML blocks.
    /// </summary>
    private const string TAGNAME_COMPOSITE_DATA = "CompositeData";
    private const string TAGNAME_RIGHT_DATA = "RightData";
    private const string TAGNAME_LEFT_DATA = "LeftData";

    /// <summary>
    /// Leaves an empty pair and skips validation and event hookup, so an instance built this way
    /// forwards no side events.
    /// </summary>
    private RealTimeCaptureCompositeData()
    {
        _captureData = new Pair<RealTimeCaptureData>();
    }

    /// <summary>
    /// The pair receives the arguments in left, right order, the reverse of this constructor's
    /// parameter order; validation then throws ArgumentException if the pair reports no side or a
    /// binaural pair disagrees.
    /// </summary>
    public RealTimeCaptureCompositeData(RealTimeCaptureData rightData, RealTimeCaptureData leftData)
    {
        _captureData = new Pair<RealTimeCaptureData>(leftData, rightData);
        CompleteConstructionWithMemberData();
    }

    /// <summary>
    /// The reader must be on a CompositeData element; sides are filled from its children before
    /// validation, so XML whose two sides differ in ID, time stamp, label, visibility or highlight
    /// fails with ArgumentException.
    /// </summary>
    public RealTimeCaptureCompositeData(XmlReader reader)
    {
        _captureData = new Pair<RealTimeCaptureData>();
        ReadXml(reader);
        CompleteConstructionWithMemberData();
    }

    /// <summary>
    /// Must run after the pair is filled: it enforces the invariants the getters rely on and then
    /// attaches the handlers that forward side events.
    /// </summary>
    private void CompleteConstructionWithMemberData()
    {
        if ( _captureData.SupportedSide == FittingSide.None )
        {
            throw new ArgumentException("At least one RealTimeCaptureData object is required");
        }

        // Both sides must agree on ID, TimeStamp, Label, Visible and Highlighted, which is what
        // lets ID and TimeStamp be read from a single side later; curve color is not compared
        // here.
        if ( _captureData.SupportedSide == FittingSide.Binaural )
        {
            if (_captureData.Right.ID != _captureData.Left.ID)
            {
                throw new ArgumentException("The ID from both RealTimeCaptureData objects must match");
            }

            if (_captureData.Right.TimeStamp != _captureData.Left.TimeStamp )
            {
                throw new ArgumentException("The TimeStamp from both RealTimeCaptureData objects must match");
            }
            if (_captureData.Right.Label != _captureData.Left.Label )
            {
                throw new ArgumentException("The label from both RealTimeCaptureData objects must match");
            }
            if (_captureData.Right.Visible != _captureData.Left.Visible)
            {
                throw new ArgumentException("The visibility from both RealTimeCaptureData objects must match");
            }
            if (_captureData.Right.Highlighted != _captureData.Left.Highlighted)
            {
                throw new ArgumentException("The highlighted value from both RealTimeCaptureData objects must match");
            }
        }

        // Four handlers are attached per present side; RemoveSide detaches the same four, so a
        // change to this list must be mirrored there.
        if ( _captureData.Right != null )
        {
            _captureData.Right.CaptureLabelChanged += RealTimeCaptureData_CaptureLabelChanged;
            _captureData.Right.CaptureVisibilityChanged +=
                    RealTimeCaptureData_CaptureVisibilityChanged;
            _captureData.Right.CurveColorChanged += RealTimeCaptureData_CurveColorChanged;
            _captureData.Right.CaptureHighlightedChanged += RealTimeCaptureData_CaptureHighlightedChanged;
        }

        if ( _captureData.Left != null )
        {
            _captureData.Left.CaptureLabelChanged += RealTimeCaptureData_CaptureLabelChanged;
            _captureData.Left.CaptureVisibilityChanged +=
                    RealTimeCaptureData_CaptureVisibilityChanged;
            _captureData.Left.CurveColorChanged += RealTimeCaptureData_CurveColorChanged;
            _captureData.Left.CaptureHighlightedChanged += RealTimeCaptureData_CaptureHighlightedChanged;
        }
    }

    /// <summary>
    /// This and the three checks below return true unless both sides are present and differ, so a
    /// single-sided capture forwards every side event.
    /// </summary>
    private bool DoLabelsMatch()
    {
        var label = true;
        if ( _captureData.Right != null && _captureData.Left != null )
        {
            if (_captureData.Right.Label != _captureData.Left.Label)
            {
                label = false;
            }
        }
        return label;
    }

    private bool DoVisibitiesMatch()
    {
        var viz = true;
        if ( _captureData.Right != null && _captureData.Left != null )
        {
            if (_captureData.Right.Visible != _captureData.Left.Visible)
            {
                viz = false;
            }
        }
        return viz;
    }

    private bool DoCurveColorsMatch()
    {
        var colorsMatch = true;
        if (_captureData.Right != null && _captureData.Left != null)
        {
            if (_captureData.Right.CurveColor != _captureData.Left.CurveColor)
            {
                colorsMatch = false;
            }
        }
        return colorsMatch;
    }
    private bool DoHighlightedsMatch()
    {
        var highlighteds = true;
        if (_captureData.Right != null && _captureData.Left != null)
        {
            if (_captureData.Right.Highlighted != _captureData.Left.Highlighted)
            {
                highlighteds = false;
            }
        }
        return highlighteds;
    }

    /// <summary>
    /// Prefers Right over Left, so for a binaural capture the getters report Right's values; throws
    /// IndexOutOfRangeException only when both sides are null.
    /// </summary>
    private RealTimeCaptureData GetDataToAccess()
    {
        if (_captureData.Right != null)
        {
            return _captureData.Right;
        }
        else if(_captureData.Left != null)
        {
            return _captureData.Left;
        }
        else
        {
            throw new IndexOutOfRangeException("Expected at least one side of capture data to have a value");
        }
    }

    /// <summary>
    /// Allowed only on a binaural capture and leaves a single-sided one; handlers are detached
    /// before the reference is dropped so the removed side stops forwarding events to this object.
    /// </summary>
    internal void RemoveSide(FittingSide side)
    {
        if (CaptureSide != FittingSide.Binaural)
        {
            throw new InvalidOperationException("Remove is only allowed for a binaural capture");
        }

        // Any side value other than Right, including Left, removes the left data.
        if (side == FittingSide.Right)
        {
            _captureData.Right.CaptureLabelChanged -= RealTimeCaptureData_CaptureLabelChanged;
            _captureData.Right.CaptureVisibilityChanged -= RealTimeCaptureData_CaptureVisibilityChanged;
            _captureData.Right.CurveColorChanged -= RealTimeCaptureData_CurveColorChanged;
            _captureData.Right.CaptureHighlightedChanged -= RealTimeCaptureData_CaptureHighlightedChanged;
            _captureData.Right = null; 
        }
        else
        {
            _captureData.Left.CaptureLabelChanged -= RealTimeCaptureData_CaptureLabelChanged;
            _captureData.Left.CaptureVisibilityChanged -=
                RealTimeCaptureData_CaptureVisibilityChanged;
            _captureData.Left.CurveColorChanged -= RealTimeCaptureData_CurveColorChanged;
            _captureData.Left.CaptureHighlightedChanged -= RealTimeCaptureData_CaptureHighlightedChanged;
            _captureData.Left = null;
        }
    }

    /// <summary>
    /// Re-raises with this object as sender. When a setter here updates Right and then Left, a
    /// label event raised during the Right write sees differing labels and is dropped, so
    /// subscribers hear the change only once both sides hold the new label.
    /// </summary>
    private void RealTimeCaptureData_CaptureLabelChanged(object sender, CaptureLabelChangedEventArgs e)
    {
        if (DoLabelsMatch())
        {
            _captureLabelChanged?.Invoke(this, e);
        }
    }

    private void RealTimeCaptureData_CaptureVisibilityChanged(object sender, CaptureVisibilityChangedEventArgs e)
    {
        if (DoVisibitiesMatch())
        {
            _captureVisibilityChanged?.Invoke(this, e);
        }
    }
    private void RealTimeCaptureData_CurveColorChanged(object sender, CurveColorChangedEventArgs e)
    {
        if (DoCurveColorsMatch())
        {
            _curveColorChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Copies the new highlight state to whichever side does not yet have it, keeping the binaural
    /// invariant; the inequality checks stop the side that raised the event from being written
    /// again, which avoids a back-and-forth if setting Highlighted raises the event.
    /// </summary>
    private void RealTimeCaptureData_CaptureHighlightedChanged(object sender, CaptureHighlightedChangedEventArgs e)
    {
        if (_captureData.Right != null && _captureData.Right.Highlighted != e.Highlighted)
        {
            _captureData.Right.Highlighted = e.Highlighted;
        }
        if (_captureData.Left != null && _captureData.Left.Highlighted != e.Highlighted)
        {
            _captureData.Left.Highlighted = e.Highlighted;
        }
    }

    /// <summary>
    /// ID and TimeStamp are read-only and come from the side chosen by GetDataToAccess.
    /// </summary>
    public Guid ID
    {
        get
        {
            return GetDataToAccess().ID;
        }
    }

    public DateTime TimeStamp
    {
        get
        {
            return GetDataToAccess().TimeStamp;
        }
    }

    public Color CurveColor
    {
        get
        {
            return GetDataToAccess().CurveColor;
        }
        set
        {
            // The comparison uses the getter, which reads Right when present; when the value
            // differs, both present sides are updated before PropertyChanged is raised.
            if (CurveColor != value)
            {
                if (_captureData.Right != null)
                {
                    _captureData.Right.CurveColor = value;
                }
                if (_captureData.Left != null)
                {
                    _captureData.Left.CurveColor = value;
                }
                OnPropertyChanged("CurveColor");
            }
        }
    }

    public string Label
    {
        get
        {
            return GetDataToAccess().Label;
        }

        // Writes every present side and raises PropertyChanged even when the value is unchanged.
        set
        {
            if ( _captureData.Right != null )
            {
                _captureData.Right.Label = value;
            }
            if ( _captureData.Left != null )
            {
                _captureData.Left.Label = value;
            }
            OnPropertyChanged("Label");
        }
    }

    /// <summary>
    /// Example: a Label of "Capture 1" gives "Capture 1 - " followed by the category string of the
    /// representative side's current data type.
    /// </summary>
    public string ReportLabel
    {
        get
        {
            return $"{Label} - {GetDataToAccess().CurrentRealTimeDataType.GetCatString()}";
        }
    }


    public bool CurveVisible
    {
        get
        {
            return GetDataToAccess().Visible;
        }

        set
        {

            if (_captureData.Right != null)
            {
                _captureData.Right.Visible = value;
            }
            if (_captureData.Left != null)
            {
                _captureData.Left.Visible = value;
            }
            OnPropertyChanged("CurveVisible");
        }

    }

    public bool CurveHighlighted
    {
        get
        {
            return GetDataToAccess().Highlighted;
        }

        // Sets every present side to the same value, keeping the two sides equal.
        set
        {

            if (_captureData.Right != null)
            {
                _captureData.Right.Highlighted = value;
            }
            if (_captureData.Left != null)
            {
                _captureData.Left.Highlighted = value;
            }
        }

    }

    public CaptureType CaptureType { get { return GetDataToAccess().CaptureType; } }

    /// <summary>
    /// Comes straight from the pair and is the value RemoveSide checks.
    /// </summary>
    public FittingSide CaptureSide { get { return _captureData.SupportedSide; } }

    public RealTimeCaptureData RightData { get { return _captureData.Right; } }
    public RealTimeCaptureData LeftData { get { return _captureData.Left; } }

    /// <summary>
    /// Indexes the pair by Side, a separate enum from the FittingSide used elsewhere in this class.
    /// </summary>
    public RealTimeCaptureData GetRealTimeCaptureData(Side side)
    {
        return _captureData[side];
    }

    /// <summary>
    /// Reads nodes until the matching CompositeData end element, which it steps past so the reader
    /// sits on the following node, or until the end of the input; only element nodes are handed to
    /// ReadXmlElement.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        if (!TAGNAME_COMPOSITE_DATA.Equals(reader.Name))
        {
            throw new SerializationException("This object cannot be deserialized from the XML provided.");
        }

        do
        {
            reader.Read();
            if ((TAGNAME_COMPOSITE_DATA.Equals(reader.Name)) && (reader.NodeType == XmlNodeType.EndElement))
            {
                reader.Read();
                break;
            }

            if (reader.NodeType == XmlNodeType.Element)
            {
                ReadXmlElement(reader);
            }
        } while (!reader.EOF);

    }

    /// <summary>
    /// Right is written before Left and an absent side is left out entirely; ReadXml accepts the
    /// children in either order because it dispatches on tag name.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement(TAGNAME_COMPOSITE_DATA);

        if (_captureData.Right != null)
        {
            writer.WriteStartElement(TAGNAME_RIGHT_DATA);
            _captureData.Right.WriteXml(writer);
            writer.WriteEndElement();
        }

        if (_captureData.Left != null)
        {
            writer.WriteStartElement(TAGNAME_LEFT_DATA);
            _captureData.Left.WriteXml(writer);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Advances past the RightData or LeftData start tag and lets the RealTimeCaptureData
    /// constructor read from there; a second tag of the same name replaces the earlier side, and
    /// any other element returns false and is passed over.
    /// </summary>
    private bool ReadXmlElement(XmlReader reader)
    {
        if (TAGNAME_LEFT_DATA.Equals(reader.Name))
        {
            if (reader.Read())
            {
                _captureData.Left = new RealTimeCaptureData(reader);
                return true;
            }

        }
        else if (TAGNAME_RIGHT_DATA.Equals(reader.Name))
        {
            if (reader.Read())
            {
                _captureData.Right = new RealTimeCaptureData(reader);
                return true;
            }

        }


        return false;
    }
}
