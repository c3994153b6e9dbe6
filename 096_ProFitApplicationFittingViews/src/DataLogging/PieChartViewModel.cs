/*
 * Holds the pie pieces of one data-log chart together with the side it covers and the side
 * currently selected; IsActive and the two headings are derived from these. The constructor builds
 * one PiePieceViewModel per index, in the given order. Merge lets a chart absorb another with
 * identical pieces by adding that chart's side to its own. Changes to either side also raise
 * notifications for IsActive and the headings.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.DataLogging
{
    public class PieChartViewModel : BaseNotifyPropertyChanged, ISideSwitchingSupport
    {
        /// <summary>
        /// Side or sides this chart covers; Merge widens it with another chart's side.
        /// </summary>
        private SideHelper _side;
        private SideHelper _currentSide = new SideHelper();

        private List<PiePieceViewModel> _pieces = new List<PiePieceViewModel>();

        public PieChartViewModel(FittingSide side, IDictionary<int, FormattedMeasurement> formattedMeasurements, IEnumerable<int> indices, System.Func<int, Side, string> getNameFromIndex)
        {
            _side = new SideHelper(side);

            int pieceCount = 0;
            foreach (var index in indices)
            {
                pieceCount++;
                // Brush keys count positions from 1, not index values: indices 4 and 7 get
                // DataLogPieBrush1 and DataLogPieBrush2.
                string brushName = "DataLogPieBrush" + pieceCount;
                string gradientBrushKey = "DataLogPieGradientBrush" + pieceCount;
                // Every index must be a key of formattedMeasurements, or the indexer throws
                // KeyNotFoundException.
                _pieces.Add(new PiePieceViewModel(getNameFromIndex(index, Side.ForceMonaural()), formattedMeasurements[index], brushName, gradientBrushKey));
            }
        }

        public FittingSide Side
        {
            get
            {
                return _side.Side;
            }
            private set
            {
                if (_side.Side != value)
                {
                    _side.Side = value;
                    // IsActive, Heading and HeadingAbbreviated depend on Side, so they are
                    // announced with it.
                    OnPropertyChanged("Side");
                    OnPropertyChanged("IsActive");
                    OnPropertyChanged("Heading");
                    OnPropertyChanged("HeadingAbbreviated");
                }
            }
        }

        public FittingSide CurrentSide
        {
            get
            {
                return _currentSide.Side;
            }
            set
            {
                if (_currentSide.Side != value)
                {
                    _currentSide.Side = value;
                    OnPropertyChanged("CurrentSide");
                    OnPropertyChanged("IsActive");
                    OnPropertyChanged("Heading");
                    OnPropertyChanged("HeadingAbbreviated");
                }
            }
        }

        public IEnumerable<PiePieceViewModel> Pieces
        {
            get
            {
                return _pieces;
            }
        }

        public bool HasVisiblePieces
        {
            get
            {
                // True when at least one piece has a positive measurement; false when there are no
                // pieces or all are zero.
                return _pieces.Any(p => p.Measurement.Measurement > 0);
            }
        }

        public bool IsActive
        {
            get
            {
                // A Binaural selection makes IsActive true regardless of Side; otherwise the chart
                // is active when its Side includes the selected side.
                return CurrentSide == FittingSide.Binaural || Side.IsSideIncluded(CurrentSide);
            }
        }

        /// <summary>
        /// A Binaural chart follows CurrentSide, showing Both, Left or Right; a one-sided chart
        /// shows its own side whatever is selected.
        /// </summary>
        public string Heading
        {
            get
            {
                if (Side == FittingSide.Binaural)
                {
                    if (CurrentSide == FittingSide.Binaural)
                    {
                        return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Both);
                    }
                    else if (CurrentSide == FittingSide.Left)
                    {
                        return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Left);
                    }
                    else if (CurrentSide == FittingSide.Right)
                    {
                        return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Right);
                    }
                }
                else if (Side == FittingSide.Left)
                {
                    return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Left);
                }
                else if (Side == FittingSide.Right)
                {
                    return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Right);
                }

                // Reached for any combination not matched above, such as a Binaural chart whose
                // CurrentSide is neither Binaural, Left nor Right.
                return null;
            }
        }

        /// <summary>
        /// Makes the same choice as Heading, using the abbreviated string keys.
        /// </summary>
        public string HeadingAbbreviated
        {
            get
            {
                if (Side == FittingSide.Binaural)
                {
                    if (CurrentSide == FittingSide.Binaural)
                    {
                        return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.BothAbbreviated);
                    }
                    else if (CurrentSide == FittingSide.Left)
                    {
                        return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.LeftAbbreviated);
                    }
                    else if (CurrentSide == FittingSide.Right)
                    {
                        return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.RightAbbreviated);
                    }
                }
                else if (Side == FittingSide.Left)
                {
                    return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.LeftAbbreviated);
                }
                else if (Side == FittingSide.Right)
                {
                    return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.RightAbbreviated);
                }

                return null;
            }
        }

        /// <summary>
        /// Pieces are compared by position on Name and Formatted text only, so measurements that
        /// format the same count as equal. For example, two charts both showing 40% and 60% under
        /// the same names merge, while a different count or order returns false and changes
        /// nothing.
        /// </summary>
        public bool Merge(PieChartViewModel otherChart)
        {
            if (otherChart.Pieces.Count() != Pieces.Count())
            {
                return false;
            }

            foreach (var p in Pieces.Zip(otherChart.Pieces, (p1, p2) => new {Piece = p1, OtherPiece = p2}))
            {
                if (p.Piece.Name != p.OtherPiece.Name || p.Piece.Measurement.Formatted != p.OtherPiece.Measurement.Formatted)
                {
                    return false;
                }
            }

            // Only the side set grows; the pieces of this chart are kept as they are.
            _side.Add(otherChart.Side);
            return true;
        }
    }
}
