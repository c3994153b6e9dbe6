/*
 * Keeps the lock-code text boxes numeric, moves focus on once a box is full, and recomputes
 * whether OK is enabled after every text change. Each panel group (right, left or binaural) has
 * four boxes, and a group passes only when all four parse as integers and their joined text parses
 * to a value above zero. When the binaural panel is visible, its result replaces any right or left
 * result. When no panel is visible, the button keeps its previous state.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFitStringEnums;
using ProFit.Framework.Components;
using System.Globalization;

namespace ProFit.Application.FittingViews.HearingAidLockCode
{
    /// <summary>
    /// Interaction logic for HearingAidLockCodeEntryView.xaml
    /// </summary>
    public partial class HearingAidLockCodeEntryView : UserControl
    {
        public HearingAidLockCodeEntryView()
        {
            // Builds the named panels, lock-code boxes and OK button that the handlers below read.
            InitializeComponent();
        }

        /// <summary>
        /// handles PreviewTextInput event to restrict data input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HearingAidLockCode_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled rejects the typed text, so only input that int.TryParse
            // accepts as a whole reaches the box; a lone digit passes, while a letter or a lone
            // minus sign fails to parse and is dropped.
            e.Handled = !int.TryParse(e.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// handles TextChanged event to alternate OK button visibility
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HearingAidLockCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool outerRightPanelVisible = OuterRightPanel.Visibility == Visibility.Visible;
            bool outerLeftPanelVisible = OuterLeftPanel.Visibility == Visibility.Visible;
            bool outerBinauralPanelVisible = OuterBinauralPanel.Visibility == Visibility.Visible;

            // The three side checks exclude each other, but the binaural check after them runs on
            // its own and, when its panel is visible, overwrites whatever they set.
            if (outerRightPanelVisible && outerLeftPanelVisible)
            {
                this.OkButton.IsEnabled = IsRightValid() && IsLeftValid();
            }

            if (outerRightPanelVisible && !outerLeftPanelVisible)
            {
                this.OkButton.IsEnabled = IsRightValid();
            }

            if (outerLeftPanelVisible && !outerRightPanelVisible)
            {
                this.OkButton.IsEnabled = IsLeftValid();
            }

            if (outerBinauralPanelVisible)
            {
                this.OkButton.IsEnabled = IsBinauralValid();
            }

            // Once a box holds as many characters as its MaxLength, focus jumps to the next
            // control so the code can be typed straight through; this happens after the OK state
            // is updated.
            if (((TextBox)sender).MaxLength == ((TextBox)sender).Text.Length)
            {
                if (e.OriginalSource is FrameworkElement)
                    ((FrameworkElement)e.OriginalSource).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private bool IsRightValid()
        {
            // All four boxes must be non-empty and numeric, then their texts are joined in order
            // and parsed: "00","00","00","01" gives "00000001", which is 1 and valid, while all
            // zeros give 0 and fail, as does a joined string too long for an int.
            if (IsValueValid(RightLockCode1.Text) && IsValueValid(RightLockCode2.Text) && IsValueValid(RightLockCode3.Text) && IsValueValid(RightLockCode4.Text))
            {
                // convert the data to int to make sure it isn't all 0's
                if (int.TryParse(RightLockCode1.Text + RightLockCode2.Text + RightLockCode3.Text + RightLockCode4.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out int result))
                {
                    // the code can't be all 0's
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool IsLeftValid()
        {
            // Same rule as the right side, applied to the four left boxes.
            if (IsValueValid(LeftLockCode1.Text) && IsValueValid(LeftLockCode2.Text) && IsValueValid(LeftLockCode3.Text) && IsValueValid(LeftLockCode4.Text))
            {
                // convert the data to int to make sure it isn't all 0's
                if (int.TryParse(LeftLockCode1.Text + LeftLockCode2.Text + LeftLockCode3.Text + LeftLockCode4.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out int result))
                {
                    // the code can't be all 0's
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool IsBinauralValid()
        {
            // Same rule again, applied to the four binaural boxes.
            if (IsValueValid(BinauralLockCode1.Text) && IsValueValid(BinauralLockCode2.Text) && IsValueValid(BinauralLockCode3.Text) && IsValueValid(BinauralLockCode4.Text))
            {
                // convert the data to int to make sure it isn't all 0's
                if (int.TryParse(BinauralLockCode1.Text + BinauralLockCode2.Text + BinauralLockCode3.Text + BinauralLockCode4.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out int result))
                {
                    // the code can't be all 0's
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        private bool IsValueValid(string text)
        {
            // Null or empty text fails before parsing; a single box holding zero passes here,
            // because only the joined value has to be above zero.
            if (!string.IsNullOrEmpty(text) && int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
