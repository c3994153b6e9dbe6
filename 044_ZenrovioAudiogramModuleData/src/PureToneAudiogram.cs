using System.Collections;

namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>
    /// A pure-tone curve. Its side and curve type follow from the output of its measuring
    /// condition; a caller may set them afterwards.
    /// </summary>
    public abstract class PureToneAudiogram
    {
        private readonly ArrayList _points = new ArrayList();

        protected PureToneAudiogram(MeasuringCondition measCond, PureToneAudiogramType curveType)
        {
            MeasCond = measCond;
            CurveType = curveType;
            Side = SideOf(measCond.SignalOutput1);
        }

        public MeasuringCondition MeasCond { get; }

        public Side Side { get; set; }

        public PureToneAudiogramType CurveType { get; set; }

        public void AddPoint(TonePoint point)
        {
            _points.Add(point);
        }

        /// <summary>The points in the order they were added.</summary>
        public ArrayList GetPoints()
        {
            return _points;
        }

        internal static bool IsBone(SignalOutput output)
        {
            return output == SignalOutput.BoneLeft || output == SignalOutput.BoneRight || output == SignalOutput.BoneBoth;
        }

        private static Side SideOf(SignalOutput output)
        {
            switch (output)
            {
                case SignalOutput.LeftEarPhone:
                case SignalOutput.BoneLeft:
                    return Side.Left;
                case SignalOutput.RightEarPhone:
                case SignalOutput.BoneRight:
                    return Side.Right;
                default:
                    return Side.Both;
            }
        }
    }

    /// <summary>A threshold curve: bone conduction when measured through a bone output, else air.</summary>
    public class ToneTHRAudiogram : PureToneAudiogram
    {
        public ToneTHRAudiogram(MeasuringCondition measCond)
            : base(measCond, IsBone(measCond.SignalOutput1) ? PureToneAudiogramType.BoneConduction : PureToneAudiogramType.AirConduction)
        {
        }
    }

    public class ToneMCLAudiogram : PureToneAudiogram
    {
        public ToneMCLAudiogram(MeasuringCondition measCond)
            : base(measCond, PureToneAudiogramType.MCL)
        {
        }
    }

    public class ToneUCLAudiogram : PureToneAudiogram
    {
        public ToneUCLAudiogram(MeasuringCondition measCond)
            : base(measCond, PureToneAudiogramType.UncomfortableLevel)
        {
        }
    }
}
