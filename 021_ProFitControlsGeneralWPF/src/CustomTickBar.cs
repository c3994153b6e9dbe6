/*
 * Tick marks and tick labels for BinauralPositionControl. During arrange, PositionControlTickBar
 * finds the enclosing BinauralPositionControl and passes the arranged size and reserved space to
 * its CalculateTickBarData. PositionControlLabelBar later walks that control's TickDataList and
 * draws each TickBarLabel centred on its tick, clamped at the ends and optionally split onto two
 * lines. Each TickData item stores only its value, pixel position and position strings. It works
 * out labels, tooltips and side markers from its ParentControl each time they are read.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Only TickValue, TickPositionPix and the two position strings are stored and raise
    /// PropertyChanged. Every other property reads ParentControl on each access, so ParentControl
    /// must be set first, or a NullReferenceException follows. Changes on the parent are not
    /// announced by this item.
    /// </summary>
    public class TickData : System.ComponentModel.INotifyPropertyChanged
    {
        private double _tickValue;
        private double _tickPositionPix;
        private string _zeroBasedPositionString;
        private string _oneBasedPositionString;

        public BinauralPositionControl ParentControl { get; set; }

        public double TickValue { get { return _tickValue; } set { _tickValue = value; this.OnPropertyChanged("TickValue"); } }
        public string TickBarLabel
        {
            get
            {
                // Without a label converter the number is formatted with the current culture; for
                // example, 2.5 shows as "2,5" under a German culture. Otherwise PositionLabel is
                // used.
                return ParentControl.PositionToLabelConverterFunc == null ? TickValue.ToString(CultureInfo.CurrentCulture) : PositionLabel;
            }
        }
        public double TickPositionPix { get { return _tickPositionPix; } set { _tickPositionPix = value; this.OnPropertyChanged("TickPositionPix"); } }
        public string ToolTipBase { get { return ParentControl.ToolTipBase; } }
        public string ToolTipPositionPrefix { get { return ParentControl.ToolTipPositionPrefix; } }
        public string ZeroBasedPositionString { get { return _zeroBasedPositionString; } set { _zeroBasedPositionString = value; this.OnPropertyChanged("ZeroBasedPositionString"); } }
        public string OneBasedPositionString { get { return _oneBasedPositionString; } set { _oneBasedPositionString = value; this.OnPropertyChanged("OneBasedPositionString"); } }
        public string PositionLabel
        {
            get
            {
                // The converter gets the supported side, the current side and this tick's value.
                // An empty string is returned when no converter is set.
                return ParentControl.PositionToLabelConverterFunc == null ? "" :
                    ParentControl.PositionToLabelConverterFunc(ParentControl.SideSupported, ParentControl.CurrentSide, TickValue);
            }
        }
        public System.Windows.DataTemplate TooltipTemplate { get { return ParentControl.TooltipTemplate; } }
        public string PositionToolTip
        {
            get
            {
                return ParentControl.PositionToTooltipTextConverterFunc == null ? "" :
                    ParentControl.PositionToTooltipTextConverterFunc(TickValue);
            }
        }
        public string PositionTooltipTextOneBased
        {
            get
            {
                return ConstructPositionTooltipText(true);
            }
        }
        public string PositionTooltipTextZeroBased
        {
            get
            {
                return ConstructPositionTooltipText(false);
            }
        }
        public string PositionTooltipTextUsingLabels
        {
            get
            {
                return ConstructPositionTooltipTextWithLabels();
            }
        }

        public bool ShowBinaural
        {
            get
            {
                // A shared marker appears only when CrosTransmitterSide is Binaural and both
                // values equal this tick under exact double equality.
                if (ParentControl.CrosTransmitterSide != FittingSide.Binaural)
                    return false;
                return ParentControl.RightValue == this.TickValue && ParentControl.LeftValue == this.TickValue;
            }
        }

        public bool ShowRight
        {
            get
            {
                // Never shown when CrosTransmitterSide is Right. Otherwise it is shown when the
                // right value equals this tick and the shared binaural marker does not already
                // cover it.
                if (ParentControl.CrosTransmitterSide == FittingSide.Right)
                    return false;
                return !ShowBinaural && ParentControl.RightValue == this.TickValue;
            }
        }
        public bool ShowLeft
        {
            get
            {
                // Mirrors ShowRight for the left side, suppressed when CrosTransmitterSide is
                // Left.
                if (ParentControl.CrosTransmitterSide == FittingSide.Left)
                    return false;
                return !ShowBinaural && ParentControl.LeftValue == this.TickValue;
            }
        }

        /// <summary>
        /// If the prefix contains "{0}", it is used as a format string: "Position {0}" with "3"
        /// gives "Position 3". Any other prefix is joined with a space: "Pos" gives "Pos 3". A null
        /// prefix throws on IndexOf.
        /// </summary>
        private string ConstructPositionTooltipText(bool OneBased)
        {
            string positionTooltipText = OneBased ? OneBasedPositionString : ZeroBasedPositionString;
            string prefix = ToolTipPositionPrefix;
            if (prefix.IndexOf("{0}") != -1)
            {
                return string.Format(CultureInfo.CurrentCulture, prefix, positionTooltipText);
            }
            else
            {
                return prefix + " " + positionTooltipText;
            }
        }

        /// <summary>
        /// Follows the same prefix rule as ConstructPositionTooltipText, but inserts PositionLabel.
        /// </summary>
        private string ConstructPositionTooltipTextWithLabels()
        {
            string prefix = ToolTipPositionPrefix;
            if (prefix.IndexOf("{0}") != -1)
            {
                return string.Format(CultureInfo.CurrentCulture, prefix, PositionLabel);
            }
            else
            {
                return prefix + " " + PositionLabel;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass property names explicitly; CallerMemberName fills the name only when a
        /// caller omits it.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName()] string property = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Draws every tick label in OnRender using the label font, size, brush and text formatting
    /// mode of the enclosing BinauralPositionControl. Any exception, such as a missing parent or a
    /// null label, ends the loop silently, so labels drawn before it stay and the rest are skipped.
    /// </summary>
    internal class PositionControlLabelBar : FrameworkElement
    {
        protected override void OnRender(DrawingContext dc)
        {
            try
            {
                var parentControl = PositionControlTickBar.GetParent<BinauralPositionControl>(this);

                // Horizontal labels may overhang by 10 pixels at each end. Their x is kept within
                // -10 and TickBarWidth + ReservedSpace + 10.
                double paddingPix = -10;
                double maxPix = parentControl.TickBarWidth + parentControl.ReservedSpace + 10;
                // Half the reserved space is added to each tick position before a label is centred
                // on it.
                double halfReservedPix = parentControl.ReservedSpace / 2.0;
                foreach (var tick in parentControl.TickDataList)
                {
                    FormattedText text = new FormattedText(tick.TickBarLabel, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(parentControl.LabelFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), parentControl.LabelFontSize, parentControl.LabelFontForeground, new NumberSubstitution(), (TextFormattingMode)parentControl.GetValue(TextOptions.TextFormattingModeProperty), VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    Point p;
                    if (parentControl.Orientation == System.Windows.Controls.Orientation.Horizontal)
                    {
                        // With TickPositionPix 100, ReservedSpace 20 and a 30-pixel-wide label, x
                        // = 100 + 10 - 15 = 95. A start left of -10 is moved to -10, and a right
                        // edge past maxPix is pulled back onto maxPix.
                        p = new Point(tick.TickPositionPix + halfReservedPix - text.Width / 2, 0);
                        if (p.X < paddingPix)
                            p.Offset(paddingPix - p.X, 0);
                        else if (p.X + text.Width > maxPix)
                            p.Offset(maxPix - (p.X + text.Width), 0);
                    }
                    else
                    {
                        // Vertical labels are centred on the tick along y and are not clamped.
                        p = new Point(0, tick.TickPositionPix + halfReservedPix - text.Height / 2);
                    }

                    FormattedText secondText = null;
                    Point secondP = new Point(0, 0);
                    // Two lines are used only when wrapping is allowed, the orientation is
                    // horizontal and the label has an inner space. The chosen space is dropped,
                    // and both halves are measured again.
                    if (parentControl.AllowLabelTextWrapping && parentControl.Orientation == System.Windows.Controls.Orientation.Horizontal &&
                        GetTextWrapSplitIndex(tick.TickBarLabel) != -1)
                    {
                        string firstString = tick.TickBarLabel;
                        int wrapSplitIndex = GetTextWrapSplitIndex(firstString);
                        // For "Very Loud Sound" the split index is 9, which gives "Very Loud" and
                        // "Sound".
                        string secondString = firstString.Substring(wrapSplitIndex + 1, firstString.Length - (wrapSplitIndex + 1));
                        firstString = firstString.Substring(0, wrapSplitIndex);
                        text = new FormattedText(firstString, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(parentControl.LabelFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), parentControl.LabelFontSize, parentControl.LabelFontForeground, new NumberSubstitution(), (TextFormattingMode)parentControl.GetValue(TextOptions.TextFormattingModeProperty), VisualTreeHelper.GetDpi(this).PixelsPerDip);
                        secondText = new FormattedText(secondString, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(parentControl.LabelFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), parentControl.LabelFontSize, parentControl.LabelFontForeground, new NumberSubstitution(), (TextFormattingMode)parentControl.GetValue(TextOptions.TextFormattingModeProperty), VisualTreeHelper.GetDpi(this).PixelsPerDip);

                        p = new Point(tick.TickPositionPix + halfReservedPix - text.Width / 2, 0);
                        if (p.X < paddingPix)
                            p.Offset(paddingPix - p.X, 0);
                        else if (p.X + text.Width > maxPix)
                            p.Offset(maxPix - (p.X + text.Width), 0);
                        // The second line sits one line height plus 2 pixels below the first. It
                        // is centred and clamped in the same way using its own width.
                        secondP = new Point(tick.TickPositionPix + halfReservedPix - secondText.Width / 2, secondText.Height + 2);
                        if (secondP.X < paddingPix)
                            secondP.Offset(paddingPix - secondP.X, 0);
                        else if (secondP.X + secondText.Width > maxPix)
                            secondP.Offset(maxPix - (secondP.X + secondText.Width), 0);
                    }
                    dc.DrawText(text, p);
                    if (secondText != null)
                    {
                        dc.DrawText(secondText, secondP);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the index, in the untrimmed text, of the space that best balances the character
        /// counts before and after it, or -1 when the trimmed text has no space. Leading spaces are
        /// counted back in, so "  a b" gives 3. On a tie the earlier space wins, because only a
        /// strictly smaller difference replaces the best one. For "Very Loud Sound" the spaces at 4
        /// and 9 give differences 6 and 4, so 9 is chosen.
        /// </summary>
        private int GetTextWrapSplitIndex(string text)
        {
            string trimmedtext = text.TrimStart(' ');
            int indexOfBegin = text.Length - trimmedtext.Length;
            trimmedtext = trimmedtext.TrimEnd(' ');
            int indexOfBestSplit = -1;
            // Starts above any difference possible for labels shorter than 65535 characters.
            int bestDifference = UInt16.MaxValue;
            int indexOfNextSpace = 0;
            while (trimmedtext.IndexOf(' ', indexOfNextSpace) != -1)
            {
                int indexOfCurrentSpace = trimmedtext.IndexOf(' ', indexOfNextSpace);
                int clength = trimmedtext.Length - indexOfCurrentSpace - 1;
                int difference = Math.Abs(indexOfCurrentSpace - clength);
                if (difference < bestDifference)
                {
                    bestDifference = difference;
                    indexOfBestSplit = indexOfCurrentSpace;
                }
                indexOfNextSpace = indexOfCurrentSpace + 1;
            }
            if (indexOfBestSplit == -1)
            {
                return -1;
            }
            else
            {
                return indexOfBestSplit + indexOfBegin;
            }
        }
    }

    /// <summary>
    /// Uses the arrange pass to let the parent BinauralPositionControl compute its tick data for
    /// the actual size before TickBar's own arrangement runs.
    /// </summary>
    internal class PositionControlTickBar : TickBar
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            try
            {
                var parentControl = PositionControlTickBar.GetParent<BinauralPositionControl>(this);
                // A ReservedSpace of 0 falls back to the parent's ThumbDiameter.
                double reservedSpace = (base.ReservedSpace != 0) ? base.ReservedSpace : parentControl.ThumbDiameter;
                parentControl.CalculateTickBarData(finalSize.Width, finalSize.Height, reservedSpace);
            }
            catch
            {
                // Any failure, including the case where no BinauralPositionControl ancestor
                // exists, is rethrown as a bare InvalidOperationException without the inner
                // exception.
                throw new InvalidOperationException();
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T. It returns null
        /// when the root is reached or when an ancestor that is not a FrameworkElement stops the
        /// walk.
        /// </summary>
        public static T GetParent<T>(FrameworkElement child) where T : FrameworkElement
        {
            FrameworkElement child2 = child;
            while (true)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(child2);
                if (visualParent != null)
                {
                    if (visualParent is T)
                    {
                        return (T)visualParent;
                    }
                    if (visualParent is FrameworkElement)
                    {
                        child2 = ((FrameworkElement)visualParent);
                        continue;
                    }
                }
                break;
            }
            return default(T);
        }
    }
}
