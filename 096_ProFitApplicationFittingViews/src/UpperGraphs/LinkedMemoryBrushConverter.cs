using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Multi-binding converter that picks a curve brush from three fitting sides: the curve's side,
    /// the editor side and an optional target side whose curve is drawn on the other ear.
    /// </summary>
    public class LinkedMemoryBrushConverter : IMultiValueConverter
    {
        /// <summary>
        /// Creates a new instance of the <see cref="LinkedMemoryBrushConverter"/>.
        /// </summary>
        public LinkedMemoryBrushConverter()
        {
            // Brushes are read once from the skin active at construction, so a later skin change
            // does not reach an existing converter.
            var skin = SkinResources.CurrentSkinResources;
            OnRight = (Brush)skin["rightSideBrush"];
            OnLeft = (Brush)skin["leftSideBrush"];
            OnBinaural = (Brush)skin["binauralBrush"];
            OnNone = Brushes.Transparent;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the brush that is returned when the value side is binaural.
        /// </summary>
        public Brush OnBinaural { get; set; }

        /// <summary>
        /// Gets or sets the brush that is returned when the value side is right.
        /// </summary>
        public Brush OnRight { get; set; }

        /// <summary>
        /// Gets or sets the brush that is returned when the value side is left.
        /// </summary>
        public Brush OnLeft { get; set; }

        /// <summary>
        /// Gets or sets the brush that is returned when the value side is none.
        /// </summary>
        public Brush OnNone { get; set; }

        #endregion

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly three FittingSide values, including unset binding
            // values, falls through to OnNone.
            if (values != null && values.Length == 3 && values[0] is FittingSide v0
                && values[1] is FittingSide editorSide
                && values[2] is FittingSide targetSide)
            {
                // get the side the curve would normally be on if shown
                var sideHelper = new SideHelper(v0);
                // The curve keeps only the part of its side that the editor also shows. For
                // example Binaural with editor Left gives Left.
                FittingSide finalSide = sideHelper.GetIntersection(editorSide);

                // without a target side the sides don't swap
                if (targetSide != FittingSide.None)
                {
                    // side on target sides should swap to the other side
                    SideHelper targetSideHelper = new SideHelper(targetSide.OtherSide());
                    // Against the opposite of the target side, a curve on the target side drops
                    // out. For example a Left curve with target Left gives None, and with target
                    // Right it stays Left.
                    finalSide = targetSideHelper.GetIntersection(finalSide);
                }

                // return matching brush
                switch (finalSide)
                {
                    case FittingSide.Binaural:
                        return OnBinaural;
                    case FittingSide.Left:
                        return OnLeft;
                    case FittingSide.Right:
                        return OnRight;
                    case FittingSide.None:
                        return OnNone;
                }
            }

            // default fall back
            return OnNone;
        }

        /// <summary>
        /// One-way converter; binding back is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
