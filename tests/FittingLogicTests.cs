using System.Data;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using Xunit;

namespace ProFit.Tests.FittingLogic
{
    /// <summary>
    /// The fitting logic (065): an audiogram entered for both ears is kept by the audiogram manager in the legacy form
    /// the office system stores, and read back from it as the manager reads an office-system audiogram.
    /// </summary>
    public class FittingLogicTests
    {
        private static AudiogramSpectrum Curve(params (int Frequency, int Level, AudiogramPointType Type)[] points) =>
            new AudiogramSpectrum(points.Select(p => new AudiogramPoint(p.Frequency, p.Level, p.Type)));

        [Fact]
        public void AnEnteredAudiogramIsKeptInTheOfficeSystemFormAndReadBackPerEar()
        {
            var left = new Audiogram
            {
                AirConductionThresholds = Curve((500, 20, AudiogramPointType.Normal), (1000, 35, AudiogramPointType.Masked), (4000, 125, AudiogramPointType.NoResponse)),
                UncomfortableLevel = Curve((1000, 100, AudiogramPointType.Normal)),
            };
            var right = new Audiogram
            {
                AirConductionThresholds = Curve((500, 40, AudiogramPointType.Normal), (2000, 55, AudiogramPointType.Normal)),
                BoneConductionThresholds = Curve((500, 30, AudiogramPointType.Normal)),
            };

            using var stored = new MemoryStream();
            AudiogramManager.SerializeLegacyAudiogramState(new Pair<IAudiogram>(left, right), stored, true);
            stored.Position = 0;
            using var read = new DataSet();
            read.ReadXml(stored, XmlReadMode.ReadSchema);

            var readLeft = AudiogramManager.DeserializeLegacyAudiogram(read, FittingSide.Left);
            var readRight = AudiogramManager.DeserializeLegacyAudiogram(read, FittingSide.Right);

            Assert.Equal(new[] { (500, 20, AudiogramPointType.Normal), (1000, 35, AudiogramPointType.Masked), (4000, 125, AudiogramPointType.NoResponse) },
                readLeft.AirConductionThresholds.Select(p => (p.Key, p.Value.Value, p.Value.AudiogramPointType)));
            Assert.Equal(100, readLeft.UncomfortableLevel.Single().Value.Value);
            Assert.Null(readLeft.BoneConductionThresholds);
            Assert.Equal(new[] { (500, 40), (2000, 55) }, readRight.AirConductionThresholds.Select(p => (p.Key, p.Value.Value)));
            Assert.Equal(30, readRight.BoneConductionThresholds.Single().Value.Value);
            Assert.Null(readRight.UncomfortableLevel);
        }

        [Fact]
        public void AudiogramDataWithoutItsCurveColumnsIsRefused()
        {
            var table = new DataTable("Audiogram");
            table.Columns.Add("Side", typeof(string));
            table.Columns.Add("Key", typeof(int));
            table.ExtendedProperties.Add("SerializationVersion", 1);

            Assert.Throws<AudiogramException>(() => AudiogramManager.DeserializeLegacyAudiogramData(table));
        }

        /// <summary>
        /// An audiogram change that leaves a side without an audiogram (052 SessionControllerBase compares each changed
        /// side) finds two missing audiograms the same.
        /// </summary>
        [Fact]
        public void TwoMissingAudiogramsCompareAsEqual()
        {
            Assert.True(CommonFittingDataFunctions.IsEntireTranslatedAudiogramSideEqual(null, null));
            Assert.True(CommonFittingDataFunctions.IsEntireUntranslatedAudiogramSideEqual(null, null));
        }

        /// <summary>
        /// The audiogram source an aid reports (read at session connect) gives the fitting its
        /// audiogram mode; an audiogram the aid came with from manufacturing is a regular one.
        /// </summary>
        [Fact]
        public void AnAudiogramAnAidCameWithReadsAsARegularAudiogram()
        {
            Assert.Equal(AudiogramMode.Regular, AudiogramSource.Manufacturing.ToAudiogramMode());
        }

        /// <summary>A new level for a masked point (the in-situ audiometer sets one so) keeps the point masked.</summary>
        [Fact]
        public void ANewLevelKeepsThePointsType()
        {
            var curve = new FittingCurve(Curve((1000, 35, AudiogramPointType.Masked)), Side.Left);

            curve[1000] = 50;

            Assert.Equal((50, AudiogramPointType.Masked), (curve.Curve[1000].Value, curve.Curve[1000].AudiogramPointType));
        }

        /// <summary>With no side to capture, capture over time does not start and is not shown running.</summary>
        [Fact]
        public void CaptureOverTimeWithNoSideDoesNotStart()
        {
            var manager = new RealTimeCaptureManager();

            manager.SetCaptureOverTimeActive(true, null);

            Assert.False(manager.IsCaptureOverTimeActive);
        }
    }
}
