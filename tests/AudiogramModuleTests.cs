/*
 * Round-trips audiogram sessions through the DataConverter200 byte record. Session builds two left
 * air points, one right bone point and one speech reception threshold point. The tests check this
 * data by reading it back through the converter, and also by marshaling the raw bytes into the
 * record structure and reading its fields by name. Further tests cover an empty speech score and
 * an empty session.
 */
using System.Runtime.InteropServices;
using Xunit;
using Zenrovio.AudiogramModule.Data;
using Record200 = Zenrovio.AudiogramModule.Data.Audiological200;

namespace ProFit.Tests.AudiogramModule
{
    public class AudiogramModuleTests
    {
        private static SessionData Session()
        {
            var session = new SessionData();
            var leftAir = new ToneTHRAudiogram(new MeasuringCondition { SignalOutput1 = SignalOutput.LeftEarPhone });
            leftAir.AddPoint(new TonePoint(500) { Intensity1 = 30 });
            leftAir.AddPoint(new TonePoint(1000) { Intensity1 = 45 });
            session.AddPureToneAudiogram(leftAir);
            var rightBone = new ToneTHRAudiogram(new MeasuringCondition { SignalOutput1 = SignalOutput.BoneRight });
            rightBone.AddPoint(new TonePoint(2000) { Intensity1 = 20 });
            session.AddPureToneAudiogram(rightBone);
            var srt = new SpeechAudiometryAudiogram(SpeechAudiogramType.SpeechReceptionThreshold,
                new MeasuringCondition { SignalOutput1 = SignalOutput.Left, WordList = "list A" });
            srt.AddPoint(new SpeechPoint { Intensity1 = 35, ScorePct = 50, Words = 25 });
            session.AddSpeechAudiometryAudiogram(srt);
            return session;
        }

        [Fact]
        public void SessionSurvivesTheRecordRoundTrip()
        {
            byte[] record = new DataConverter200().GetAudiogramData(Session());
            SessionData read = new DataConverter200().SetAudiogramData(record);

            var leftAir = read.GetPointsForToneCurve(PureToneAudiogramType.AirConduction, Side.Left);
            // Frequencies and intensities come back in the order they were added.
            Assert.Equal(new short[] { 500, 1000 }, new[] { ((TonePoint)leftAir[0]).Freq1, ((TonePoint)leftAir[1]).Freq1 });
            Assert.Equal(new short[] { 30, 45 }, new[] { ((TonePoint)leftAir[0]).Intensity1, ((TonePoint)leftAir[1]).Intensity1 });
            var rightBone = read.GetPointsForToneCurve(PureToneAudiogramType.BoneConduction, Side.Right);
            Assert.Equal(20, ((TonePoint)Assert.Single(rightBone)).Intensity1);
            // A curve that was never added reads back as null.
            Assert.Null(read.GetPointsForToneCurve(PureToneAudiogramType.AirConduction, Side.Right));

            // The point was written under SpeechReceptionThreshold and is read back under
            // ReceptionThreshold.
            var srt = (SpeechAudiometryAudiogram)Assert.Single(read.GetSpeechAudiometryAudiograms(SpeechAudiogramType.ReceptionThreshold));
            Assert.Equal(SignalOutput.Left, srt.MeasCond.SignalOutput1);
            Assert.Equal("list A", srt.MeasCond.WordList);
            Assert.Equal((35, 50, 25), (srt.GetPoint().Intensity1, srt.GetPoint().ScorePct, srt.GetPoint().Words));
        }

        [Fact]
        public void RecordReadsByNameWhereTheConverterWritesByOffset()
        {
            byte[] record = new DataConverter200().GetAudiogramData(Session());
            // The record is exactly the marshaled size of the session structure, so the whole byte
            // array maps onto one structure.
            Assert.Equal(Marshal.SizeOf<Record200.TAudioSession>(), record.Length);

            // The array is pinned so its address stays fixed while the structure is copied out,
            // and it is freed right after the copy.
            var handle = GCHandle.Alloc(record, GCHandleType.Pinned);
            var session = Marshal.PtrToStructure<Record200.TAudioSession>(handle.AddrOfPinnedObject());
            handle.Free();

            // Audiograms fill the slots in the order they were added, and the third slot stays
            // empty.
            Assert.Equal(Record200.TSignalOutput.soESLeft, session.ToneTHRAudiogram[0].MeasCond.SignalOutput1);
            Assert.Equal(Record200.TSignalOutput.soBCRight, session.ToneTHRAudiogram[1].MeasCond.SignalOutput1);
            Assert.Equal(Record200.TSignalOutput.soEmpty, session.ToneTHRAudiogram[2].MeasCond.SignalOutput1);
            Assert.Equal((short)1000, session.ToneTHRAudiogram[0].Curve[1].Freq1);
            // Intensities are stored times ten (45 becomes 450), while frequencies are stored as
            // given.
            Assert.Equal((short)450, session.ToneTHRAudiogram[0].Curve[1].Intensity1);
            // The point slot after the last written point holds -32767.
            Assert.Equal((short)-32767, session.ToneTHRAudiogram[0].Curve[2].Freq1);
            Assert.Equal((short)350, session.SpeechSRTAudiogram[0].Curve[0].Intensity1);
            // Scores are stored times one hundred: 50 becomes 5000.
            Assert.Equal((short)5000, session.SpeechSRTAudiogram[0].Curve[0].ScorePct);
        }

        [Fact]
        public void ASpeechScoreLeftEmptyStaysEmptyThroughTheRecord()
        {
            var session = new SessionData();
            var srt = new SpeechAudiometryAudiogram(SpeechAudiogramType.SpeechReceptionThreshold, new MeasuringCondition { SignalOutput1 = SignalOutput.Left });
            // A score of -32767, the empty marker, is not scaled the way 50 was.
            srt.AddPoint(new SpeechPoint { Intensity1 = 35, ScorePct = -32767 });
            session.AddSpeechAudiometryAudiogram(srt);

            SessionData read = new DataConverter200().SetAudiogramData(new DataConverter200().GetAudiogramData(session));

            var readSrt = (SpeechAudiometryAudiogram)Assert.Single(read.GetSpeechAudiometryAudiograms(SpeechAudiogramType.ReceptionThreshold));
            Assert.Equal(-32767, readSrt.GetPoint().ScorePct);
        }

        [Fact]
        public void EmptyRecordHoldsNoAudiograms()
        {
            SessionData read = new DataConverter200().SetAudiogramData(new DataConverter200().GetAudiogramData(new SessionData()));

            // An empty session reads back as empty lists, whereas a missing tone curve reads back
            // as null.
            Assert.Empty(read.GetToneTHRAudiograms());
            Assert.Empty(read.GetToneUCLAudiograms());
            Assert.Empty(read.GetSpeechAudiometryAudiograms(SpeechAudiogramType.WordRecognition));
        }
    }
}
