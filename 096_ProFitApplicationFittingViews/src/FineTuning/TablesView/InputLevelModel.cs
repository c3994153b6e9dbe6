/*
 * Holds one curve input level's cells together with its two CR flags, all fixed at construction.
 */
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class InputLevelModel
    {
        #region Private fields

        private readonly CurveInputLevel _curveInputLevel;
        private readonly IEnumerable<SingleCellModel> _cells;
        private readonly bool _isCr1;
        private readonly bool _isCr2;

        #endregion

        public InputLevelModel(CurveInputLevel curveInputLevel, IEnumerable<SingleCellModel> cells, bool isCr1,
            bool isCr2)
        {
            _curveInputLevel = curveInputLevel;
            // The sequence is stored by reference, not copied, so a lazily built sequence is
            // enumerated again each time Cells is enumerated.
            _cells = cells;
            _isCr1 = isCr1;
            _isCr2 = isCr2;
        }

        public CurveInputLevel CurveInputLevel => _curveInputLevel;
        public IEnumerable<SingleCellModel> Cells => _cells;
        public bool IsCr1 => _isCr1;
        public bool IsCr2 => _isCr2;

    }
}
