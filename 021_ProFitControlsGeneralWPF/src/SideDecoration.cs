/*
 * Attached properties that link one element's own side to a shared side selection. CurrentSide is
 * the side the element represents, and SelectedSide is the selection, bound two-way. A change to
 * either one calls RefreshIsCurrentSelectedSide, which derives IsCurrentSelectedSide and
 * CurrentSelectedSide. Writing IsCurrentSelectedSide from outside, for example through a toggle
 * binding, goes the other way: it adds the current side to SelectedSide or removes it through
 * SideHelper. That change re-enters the refresh, and the round trip stops once the values no
 * longer change.
 */
using System.Windows;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Only static attached properties and helpers are used; no instance state exists.
    /// </summary>
    public class SideDecoration : DependencyObject
    {
        #region Current Side
        /// <summary>
        /// No default is given, so an element without a CurrentSide reads default(FittingSide).
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty =
            DependencyProperty.RegisterAttached("CurrentSide",
            typeof(FittingSide), typeof(SideDecoration), new UIPropertyMetadata(CurrentSidePropertyChanged));

        public static FittingSide GetCurrentSide(DependencyObject obj)
        {
            return (FittingSide)obj.GetValue(CurrentSideProperty);
        }

        public static void SetCurrentSide(DependencyObject obj, FittingSide value)
        {
            obj.SetValue(CurrentSideProperty, value);
        }

        private static void CurrentSidePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshIsCurrentSelectedSide(sender as DependencyObject);
        }

        #endregion

        #region Selected Side

        /// <summary>
        /// Defaults to None and binds two-way, so edits made through IsCurrentSelectedSide flow
        /// back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedSideProperty =
            DependencyProperty.RegisterAttached("SelectedSide",
            typeof(FittingSide), typeof(SideDecoration), new FrameworkPropertyMetadata(FittingSide.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedSidePropertyChanged));

        public static FittingSide GetSelectedSide(DependencyObject obj)
        {
            return (FittingSide)obj.GetValue(SelectedSideProperty);
        }

        public static void SetSelectedSide(DependencyObject obj, FittingSide value)
        {
            obj.SetValue(SelectedSideProperty, value);
        }

        private static void SelectedSidePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshIsCurrentSelectedSide(sender as DependencyObject);
        }

        #endregion

        #region Is Current Selected Side

        /// <summary>
        /// True for a match, false for no match, and null for the partial case set by the refresh.
        /// It binds two-way so a bound toggle can both show the state and change the selection.
        /// </summary>
        public static readonly DependencyProperty IsCurrentSelectedSideProperty =
            DependencyProperty.RegisterAttached("IsCurrentSelectedSide",
            typeof(bool?), typeof(SideDecoration), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsCurrentSelectedSidePropertyChanged));

        public static bool? GetIsCurrentSelectedSide(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsCurrentSelectedSideProperty);
        }

        public static void SetIsCurrentSelectedSide(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsCurrentSelectedSideProperty, value);
        }

        private static void IsCurrentSelectedSidePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var obj = sender as DependencyObject;
            // The new flag is applied to the selection currently stored on the same element.
            var selectedSide = new SideHelper(GetSelectedSide(obj));
            var currentSide = GetCurrentSide(obj);
            var isSelected = (bool?)e.NewValue;
            // A null flag changes nothing, so the refresh writing null for a partial match does
            // not alter SelectedSide.
            if (isSelected.HasValue)
            {
                if (isSelected.Value)
                {
                    selectedSide.Add(currentSide);
                }
                else
                {
                    selectedSide.Remove(currentSide);
                }
                // This write raises SelectedSidePropertyChanged and a refresh. WPF only raises
                // change callbacks when a value actually differs, so the loop ends once the flag
                // and the selection agree.
                SetSelectedSide(obj, selectedSide.Side);
            }
        }

        #endregion

        #region Current Selected Side

        /// <summary>
        /// Written only by RefreshIsCurrentSelectedSide and registered without a change callback.
        /// </summary>
        public static readonly DependencyProperty CurrentSelectedSideProperty =
            DependencyProperty.RegisterAttached("CurrentSelectedSide",
            typeof(FittingSide), typeof(SideDecoration), new UIPropertyMetadata());

        public static FittingSide GetCurrentSelectedSide(DependencyObject obj)
        {
            return (FittingSide)obj.GetValue(CurrentSelectedSideProperty);
        }

        public static void SetCurrentSelectedSide(DependencyObject obj, FittingSide value)
        {
            obj.SetValue(CurrentSelectedSideProperty, value);
        }

        #endregion

        #region Internal helper methods

        private static void RefreshIsCurrentSelectedSide(DependencyObject obj)
        {
            var currentSide = GetCurrentSide(obj);
            var selectedSide = GetSelectedSide(obj);
            // Cases are checked in order: exact match; a Binaural selection with this element on a
            // single side; a Binaural element with a single-side selection; otherwise no match.
            if (currentSide == selectedSide)
            {
                SetIsCurrentSelectedSide(obj, true);
                SetCurrentSelectedSide(obj, currentSide);
            }
            else if (selectedSide == FittingSide.Binaural && new SideHelper(currentSide).IsSingleSide)
            {
                // The flag is set but CurrentSelectedSide keeps whatever value it had before.
                SetIsCurrentSelectedSide(obj, true);
            }
            else if (currentSide == FittingSide.Binaural && new SideHelper(selectedSide).IsSingleSide)
            {
                // Null marks a partial match. CurrentSelectedSide receives what GetIntersection
                // returns for this element's side and the selection.
                SetIsCurrentSelectedSide(obj, null);
                SetCurrentSelectedSide(obj, new SideHelper(currentSide).GetIntersection(selectedSide));
            }
            else
            {
                SetIsCurrentSelectedSide(obj, false);
                SetCurrentSelectedSide(obj, FittingSide.None);
            }
        }

        #endregion
    }
}
