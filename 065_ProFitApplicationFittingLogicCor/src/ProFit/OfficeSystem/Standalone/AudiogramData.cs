/*
 * Pairs a right and a left audiogram with a date string, for XML serialization through YAXLib's
 * public-property mode. The pair constructor stamps the entry with today's date. The parameterless
 * one leaves every property null for the deserializer. Equals and GetHashCode decide which entries
 * count as duplicates in a list of these records. ToString builds a two-line text of the air
 * conduction thresholds at fixed frequencies.
 */
using System;
using System.Globalization;
using System.Text;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace ProFit.OfficeSystem.Standalone
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class AudiogramData
    {
        #region public properties

        [YAXSerializableField]
        public IAudiogram RightAudiogram { get; set; }

        [YAXSerializableField]
        public IAudiogram LeftAudiogram { get; set; }

        [YAXSerializableField]
        public string Date { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor for the sake of YAXSerializer.
        /// Does not actually do anything.
        /// </summary>
        public AudiogramData()
        { }

        public AudiogramData(Pair<IAudiogram> audiograms)
        {
            RightAudiogram = audiograms.Right;
            LeftAudiogram = audiograms.Left;
            // "d" is the short date pattern, so the stored text depends on the culture active when
            // the entry is created.
            Date = DateTime.Today.ToString("d", CultureInfo.CurrentCulture);
        }

        #endregion

        #region Object Overrides

        public override bool Equals(object obj)
        {
            var returnValue = false;

            // If the argument is not an AudiogramData (null included), the result is true only
            // when this instance has all three properties null.
            if (obj is not AudiogramData test)
            {
                if(RightAudiogram is null && LeftAudiogram is null && Date is null)
                    returnValue = true;
            }
            else
            {
                // The date is not compared. All four audiograms must be non-null, because each is
                // dereferenced.
                returnValue =
                    RightAudiogram.AirConductionThresholds == test.RightAudiogram.AirConductionThresholds &&
                    LeftAudiogram.AirConductionThresholds == test.LeftAudiogram.AirConductionThresholds &&
                    RightAudiogram.BoneConductionThresholds == test.RightAudiogram.BoneConductionThresholds &&
                    LeftAudiogram.BoneConductionThresholds == test.LeftAudiogram.BoneConductionThresholds &&
                    RightAudiogram.UncomfortableLevel == test.RightAudiogram.UncomfortableLevel &&
                    LeftAudiogram.UncomfortableLevel == test.LeftAudiogram.UncomfortableLevel;
            }

            return returnValue;
        }

        public override int GetHashCode()
        {
            // Right is weighted by 2 and left by 3, so swapping sides changes the hash. For
            // example, hashes 10 and 20 give 80, but swapped they give 70. Overflow wraps in the
            // default unchecked context.
            return (RightAudiogram.GetHashCode() * 2) + (LeftAudiogram.GetHashCode() * 3);
        }

        public override string ToString()
        {
            StringBuilder cdString = new();

            _ = DateTime.Today;
            // The tab after the date and the two tabs before "L:" line the left row up under the
            // right row.
            cdString.Append(Date + "\tR: ");
            cdString.Append(FormatAudiogramString(RightAudiogram));
            cdString.Append("\n\t\tL: ");
            cdString.Append(FormatAudiogramString(LeftAudiogram));

            return cdString.ToString();
        }

        #endregion

        #region Private Methods

        private string FormatAudiogramString(IAudiogram audiogram)
        {
            StringBuilder cdString = new();
            // Frequencies in Hz, printed in this fixed order.
            int[] frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

            if (audiogram.AirConductionThresholds is not null)
            {
                foreach (int freq in frequencies)
                {
                    AudiogramPoint point;
                    // A space is written for every frequency, even one with no point. A missing
                    // 750 Hz therefore leaves two spaces in a row, and the values after it keep
                    // their position.
                    cdString.Append(" ");
                    if (audiogram.AirConductionThresholds.TryGetValue(freq, out point!))
                        cdString.Append(point.Value);
                }
            }

            // Bone conduction and uncomfortable level are shown only as presence markers, not
            // values.
            if (audiogram.BoneConductionThresholds is not null)
                cdString.Append(" B");
            if (audiogram.UncomfortableLevel is not null)
                cdString.Append(" U");

            return cdString.ToString();
        }

        #endregion
    }
}
