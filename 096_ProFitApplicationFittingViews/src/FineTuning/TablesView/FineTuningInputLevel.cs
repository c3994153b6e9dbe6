/*
 * Pairs the base input level's cells and group cells with an InputLevelModel. The curve level and
 * both CR flags are read through that model on each access, so they always match the model's
 * current values.
 */
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class FineTuningInputLevel : InputLevel
    {
        private readonly InputLevelModel _model;

        public FineTuningInputLevel(InputLevelModel model, IEnumerable<IFrequencyAndValue> cells,
            IEnumerable<IGroupCellViewModel> groupcells)
            : base(cells, groupcells)
        {
            _model = model;
        }

        public InputLevelModel Model => _model;
        public CurveInputLevel CurveInputLevel => _model.CurveInputLevel;
        public bool IsCR1 { get { return Model.IsCr1; } }
        public bool IsCR2 { get { return Model.IsCr2; } }
    }
}
