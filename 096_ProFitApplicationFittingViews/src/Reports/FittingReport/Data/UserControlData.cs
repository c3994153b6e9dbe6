/*
 * A labelled row of user-control data whose constructor creates three slots, right, ear-to-ear and
 * left, stored in one serializable list and exposed through index-based properties.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class UserControlData
    {
        public UserControlData()
        {
            // The three placeholders let the properties below index from the start, and their
            // order right, ear-to-ear, left is what indices 0, 1 and 2 rely on.
            RightEarToEarAndLeftData = new List<LabelAndValue>
            {
                new LabelAndValue(),
                new LabelAndValue(),
                new LabelAndValue()
            };
        }

        [XmlAttribute]
        public string Label { get; set; }

        [XmlArray("UserControlData.RightEarToEarAndLeftData")]
        public List<LabelAndValue> RightEarToEarAndLeftData { get; set; }

        /// <summary>
        /// Not serialized itself; the value travels through the list instead.
        /// </summary>
        [XmlIgnore]
        public LabelAndValue RightData
        {
            get => RightEarToEarAndLeftData[0];
            set => RightEarToEarAndLeftData[0] = value;
        }

        [XmlIgnore]
        public LabelAndValue EarToEarData
        {
            get => RightEarToEarAndLeftData[1];
            set => RightEarToEarAndLeftData[1] = value;
        }

        [XmlIgnore]
        public LabelAndValue LeftData
        {
            get => RightEarToEarAndLeftData[2];
            set => RightEarToEarAndLeftData[2] = value;
        }
    }
}
