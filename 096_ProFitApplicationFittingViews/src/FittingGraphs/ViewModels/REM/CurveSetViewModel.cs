/*
 * Wraps curve-set models for real-ear charts and exposes each one's Data in the shape a plot
 * needs: a sorted curve or a polygon point collection. All variants share the model, the timestamp
 * and source, and a legend group. UpdateCurveSet replaces the model's curves and raises a Data
 * change so bound charts redraw. The level variants add the model's Level, and the
 * uncomfortable-level variant adds a type tag.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using Zenrovio.Shared.Framework.MVVM;
using WPoint = System.Windows.Point;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels.REM
{
    /// <summary>
    /// Both axis types must be numeric, so the same base can serve integer frequencies with double
    /// values.
    /// </summary>
    public abstract class CurveSetViewModel<TData, XType, YType> : BaseNotifyPropertyChanged
        where XType : System.Numerics.INumber<XType>
        where YType : System.Numerics.INumber<YType>
    {
        public abstract TData Data { get; }

        public CurveSetViewModel(CurveSetModel<XType, YType> model)
        {
            // A null model throws at construction, so Model is never null afterwards.
            Model = model.ThrowIfNull(nameof(model));
        }
        protected CurveSetModel<XType, YType> Model { get; }

        public System.DateTime? Timestamp => Model.Timestamp;
        public string Source => Model.Source;

        /// <summary>
        /// Curves without a timestamp get no legend group. Otherwise the group is the local short
        /// date and short time joined by a space, so curves from one session share a group.
        /// </summary>
        [SuppressMessage("Globalization", "CA1304:Specify CultureInfo", Justification = "Use converter to attach culture later")]
        public string LegendGroup => !Timestamp.HasValue ? null : 
            string.Format(CultureInfo.CurrentCulture, "{0} {1}", Timestamp.Value.ToLocalTime().ToShortDateString(), Timestamp.Value.ToLocalTime().ToShortTimeString());

        public CurveSetModel<XType, YType> GetCurveSet() => Model;
        /// <summary>
        /// The curves are replaced rather than merged, and only Data is re-raised, so Timestamp and
        /// Source keep their old values.
        /// </summary>
        public void UpdateCurveSet(params SortedList<XType, YType>[] curves)
        {
            Model.Curves.Clear();
            Model.Curves.AddRange(curves);
            OnPropertyChanged(nameof(Data));
        }
    }

    public class CurveViewModel : CurveSetViewModel<SortedList<int, double>, int, double>
    {
        public CurveViewModel(CurveSetModel<int, double> curveSetModel) : base(curveSetModel) { }
        public override SortedList<int, double> Data => Model.Curve;
    }

    public abstract class LevelCurveSetViewModel<TData, XType, YType> : CurveSetViewModel<TData, XType, YType>
        where XType : System.Numerics.INumber<XType>
        where YType : System.Numerics.INumber<YType>
    {
        public LevelCurveSetViewModel(LevelCurveSetModel<XType, YType> curveSetModel) : base(curveSetModel) { }
        /// <summary>
        /// The cast always succeeds, because the constructor accepts only a LevelCurveSetModel.
        /// </summary>
        public int Level => (Model as LevelCurveSetModel<XType, YType>).Level;

        /// <summary>
        /// Returns the same model as the base GetCurveSet, typed as the level model.
        /// </summary>
        public LevelCurveSetModel<XType, YType> GetCurveSet() => Model as LevelCurveSetModel<XType, YType>;
    }

    public class LevelCurveViewModel : LevelCurveSetViewModel<SortedList<int, double>, int, double>
    {
        public LevelCurveViewModel(LevelCurveSetModel<int, double> curveSetModel) : base(curveSetModel) { }
        public override SortedList<int, double> Data => Model.Curve;
    }

    public class RegionViewModel : LevelCurveSetViewModel<PointCollection, int, double>
    {
        public RegionViewModel(LevelCurveSetModel<int, double> curveSetModel) : base(curveSetModel) { }

        /// <summary>
        /// Builds a closed outline by reversing every odd-indexed curve. For example, a lower curve
        /// {250:10, 500:12} and an upper curve {250:20, 500:25} give the points (250,10), (500,12),
        /// (500,25), (250,20), so the fill covers the area between the two curves.
        /// </summary>
        public override PointCollection Data
        {
            get
            {
                // A new collection is built on each read, so Data always reflects the current
                // curves.
                var pts = new PointCollection();
                for (var i = 0; i < Model.Curves.Count; i++)
                {
                    var curve = i % 2 != 0 ? Model.Curves[i].Reverse() : Model.Curves[i];
                    curve.ForEach(p => pts.Add(new(p.Key, p.Value)));
                }
                return pts;
            }
        }
    }

    public class UncomfortableLevelViewModel : CurveViewModel
    {
        /// <summary>
        /// The type tag is fixed at construction and is not part of the model.
        /// </summary>
        public UncomfortableLevelViewModel(CurveSetModel<int, double> curveSetModel, UncomfortableLevelType type) : base(curveSetModel) => Type = type;
        public UncomfortableLevelType Type { get; }
    }
}
