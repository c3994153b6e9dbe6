/*
 * Serializable per-instrument section of the fitting report. It holds descriptive values such as
 * model, serial number, side and firmware, plus lists of audiograms, configuration, indicator and
 * accessory entries, adaptive and streaming features, and channel-specific values. Lists are
 * written as elements named Type.Property and simple values as attributes. ContentProperty marks
 * UserControls as the XAML content property.
 */
#region

using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Serialization;
using ProFit.Application.FittingViews.UserControls;
using ProFit.Framework.Components;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    [XmlRoot(Namespace = "clr-namespace:ProFit.Application.FittingViews.Reports.FittingReport.Data;assembly=ProFit.App")]
    [ContentProperty("UserControls")]
    public class FittingReportInstrument
    {
        /// <summary>
        /// This class has no constructor creating its lists, so each list stays null until a caller
        /// assigns it.
        /// </summary>
        [XmlArray("FittingReportInstrument.Audiograms")]
        public List<GridVector> Audiograms { get; set; }

        [XmlArray("FittingReportInstrument.Configurations")]
        public List<LabelAndValue> Configurations { get; set; }

        [XmlArray("FittingReportInstrument.Indicators")]
        public List<LabelAndValue> Indicators { get; set; }

        [XmlArray("FittingReportInstrument.Accessories")]
        public List<LabelAndValue> Accessories { get; set; }

        /// <summary>
        /// The user-control model is written as one element under its own clr-namespace rather than
        /// as an array.
        /// </summary>
        [XmlElement(ElementName = "UserControlsReportControlModel", Namespace = "clr-namespace:ProFit.Application.FittingViews.UserControls;assembly=ProFit.App")]
        public UserControlsReportControlModel UserControls { get; set; }

        [XmlArray("FittingReportInstrument.AdaptiveFeatures")]
        public List<FittingReportFeature> AdaptiveFeatures { get; set; }

        [XmlArray("FittingReportInstrument.StreamingFeatures")]
        public List<FittingReportFeature> StreamingFeatures { get; set; }

        [XmlArray("FittingReportInstrument.ChannelSpecificValues")]
        public List<ChannelData> ChannelSpecificValues { get; set; }

        [XmlAttribute]
        public string Model { get; set; }

        [XmlAttribute]
        public string SerialNumber { get; set; }

        /// <summary>
        /// The image is left out of XML and exists only on the in-memory object.
        /// </summary>
        [XmlIgnore]
        public ImageSource InstrumentImage { get; set; }

        [XmlAttribute]
        public FittingSide Side { get; set; }

        [XmlAttribute]
        public string SideName { get; set; }

        [XmlAttribute]
        public string Firmware { get; set; }

        [XmlAttribute]
        public string ChannelSpecificValuesDisplayValuesText { get; set; }

        [XmlAttribute]
        public bool ShowAudiogramNote { get; set; }

        [XmlAttribute]
        public bool SupportsParisBluetoothAccessories { get; set; }
    }
}
