/*
 * Builds a left air-conduction curve holding a masked point and a no-response point, stores it in
 * a session and round-trips it through the DataConverter200 record. It then rebuilds audiogram
 * points from the tone points read back and compares them with the originals, flags included.
 */
using System.Linq;
using ProFit.Application.GlobalViews.AudiogramEditor;
using Xunit;
using Zenrovio.AudiogramModule.Data;

namespace ProFit.Tests.GlobalViews
{
    public class AudiogramEditorTests
    {
        [Fact]
        public void EditedCurveKeepsItsPointsThroughTheSessionRecord()
        {
            var curve = new AudiogramCurve { Side = Side.Left, CurveType = PureToneAudiogramType.AirConduction };
            var masked = new AudiogramPoint { Frequency = 1000, Level = 45, IsMasked = true };
            var noResponse = new AudiogramPoint { Frequency = 2000, Level = 90, IsNoResponse = true };
            curve.ObservableCurvePoints.Add(masked);
            curve.ObservableCurvePoints.Add(noResponse);

            var session = new SessionData();
            session.AddPureToneAudiogram(curve.GetPureToneAudiogram());
            SessionData read = new DataConverter200().SetAudiogramData(new DataConverter200().GetAudiogramData(session));

            var points = read.GetPointsForToneCurve(PureToneAudiogramType.AirConduction, Side.Left)
                .Cast<TonePoint>().Select(point => new AudiogramPoint(point)).ToList();
            Assert.Equal(new[] { masked, noResponse }, points);
            // A curve with no side data or points yields null rather than an empty audiogram.
            Assert.Null(new AudiogramCurve { Side = Side.Right }.GetPureToneAudiogram());
        }
    }
}
