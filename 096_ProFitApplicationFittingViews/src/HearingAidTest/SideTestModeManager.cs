/*
 * Records at most one optional test mode for each side and answers which side holds a given mode
 * or any mode.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.AnsiTest;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    public class SideTestModeManager
    {
        private Pair<TestMode?> _sideTestModeMap = new Pair<TestMode?>();

        public FittingSide GetTestModeSide(TestMode testMode)
        {
            return _sideTestModeMap.GetTrueSide(x => x == testMode);
        }

        public FittingSide GetAnyTestModeSide()
        {
            return _sideTestModeMap.SupportedSide;
        }

        public TestMode? GetTestMode(Side side)
        {
            return _sideTestModeMap[side];
        }

        public void Add(Side side, TestMode testMode)
        {
            // Only an empty slot is filled; a side that already holds a mode keeps it until Remove
            // clears it.
            if (_sideTestModeMap[side] == null)
                _sideTestModeMap[side] = testMode;
        }

        public void Remove(Side side)
        {
            _sideTestModeMap[side] = null;
        }
    }
}
