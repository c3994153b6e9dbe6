using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    /// <summary>
    ///     Contains the state properties of a single Fine Tuning table tone
    /// </summary>
    public class FineTuningCellSelectionInfo : CellSelectionInfo
    {
        #region Fields

        private readonly CurveInputLevel _curveInputLevel;

        private bool _isCR1;

        private bool _isCR2;

        #endregion

        /// <summary>
        ///     FineTuningCellSelectionInfo constructor.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="curveInputLevel"></param>
        /// <param name="isCR1"></param>
        /// <param name="isCR2"></param>
        /// <param name="centerFrequency"></param>
        /// <param name="lowFrequency"></param>
        /// <param name="highFrequency"></param>
        /// <param name="fireParentGroupSelectedChangedAction"></param>
        public FineTuningCellSelectionInfo(int index, CurveInputLevel curveInputLevel, bool isCR1, bool isCR2,
                int centerFrequency, int lowFrequency, int highFrequency, Action fireParentGroupSelectedChangedAction)
                : base(index, centerFrequency, lowFrequency, highFrequency, fireParentGroupSelectedChangedAction)
        {
            // The input level and the CR flags are fixed at construction; only the base class
            // tracks selection and hover.
            _curveInputLevel = curveInputLevel;
            _isCR1 = isCR1;
            _isCR2 = isCR2;
        }


        public CurveInputLevel CurveInputLevel
        {
            get { return _curveInputLevel; }
        }

        /// <summary>
        /// IsCR1 and IsCR2 only report the flags passed in; nothing in this class changes them
        /// after construction.
        /// </summary>
        public bool IsCR1 { get { return _isCR1; } }
        public bool IsCR2 { get { return _isCR2; } }
    }
}
