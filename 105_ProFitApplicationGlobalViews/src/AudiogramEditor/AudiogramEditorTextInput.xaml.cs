/*
 * Text-entry control for one curve of the audiogram editor. Each text box either edits the
 * existing AudiogramPoint in its DataContext or, when it has none, adds a point at the frequency
 * stored in its Tag. Input is limited to digits and a leading minus and is committed on Enter or
 * on lost focus. Committed text is parsed and checked against the range -10 to 120, passed through
 * AdjustToValidLevel, and written to the point or added to Curve through the
 * AudiogramEditorViewModel in DataContext, which then recomputes pure-tone averages. Side, Curve
 * and DisplayLabel are set by the hosting view, and the handlers read Curve without a null check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenrovio.AudiogramModule.Data;
using ProFit.Framework.Utils;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Interaction logic for AudiogramEditorTextInput.xaml
    /// </summary>
    public partial class AudiogramEditorTextInput : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty DisplayLabelProperty =
            DependencyProperty.Register("DisplayLabel", typeof(bool), typeof(AudiogramEditorTextInput));
        public static readonly DependencyProperty SideProperty =
            DependencyProperty.Register("Side", typeof(Side), typeof(AudiogramEditorTextInput));
        public static readonly DependencyProperty CurveProperty =
            DependencyProperty.Register("Curve", typeof(AudiogramCurve), typeof(AudiogramEditorTextInput));

        public bool DisplayLabel
        {
            get { return (bool)GetValue(DisplayLabelProperty); }
            set { SetValue(DisplayLabelProperty, value); }
        }

        public Side Side
        {
            get { return (Side)GetValue(SideProperty); }
            set { SetValue(SideProperty, value); }
        }

        public AudiogramCurve Curve
        {
            get { return (AudiogramCurve)GetValue(CurveProperty); }
            set { SetValue(CurveProperty, value); }
        }

        /**
         * Public section
         */

        public AudiogramEditorTextInput()
        {
            this.InitializeComponent();
        }

        /**
         * END: Public section
         */

        /**
         * INotifyPropertyChanged members
         */

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /**
         * END: INotifyPropertyChanged members
         */

        /**
         * Event Handlers section
         */

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Behaviour depends on the box. For a point box, M toggles masking, N toggles no
            // response and Enter commits the text; the new-point box reacts only to Enter.
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                AudiogramPoint point = textBox.DataContext as AudiogramPoint;
                if (point != null)
                {
                    if (e.Key == Key.M)
                    {
                        // UCL points cannot be marked as masked, so for them M is left unhandled.
                        if (Curve.CurveType != Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL)
                        {
                            point.IsMasked = !point.IsMasked;
                            e.Handled = true;
                        }

                    }
                    else if (e.Key == Key.N)
                    {
                        point.IsNoResponse = !point.IsNoResponse;
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Enter || e.Key == Key.Return)
                    {
                        UpdateCurvePoint(textBox, point);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // If the new point text box has focus or simply has a value and was just clicked away
                    AddNewCurvePoint(textBox);
                    e.Handled = true;
                }
            }
        }

        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;
            short num;
            // Each input chunk must parse as a short and anything else is blocked, except a minus
            // sign typed into an empty box, so that negative levels such as -10 can be entered.
            if (textBox != null && !(short.TryParse(e.Text, out num)))
            {
                if (!(e.Text.Equals("-") && string.IsNullOrEmpty(textBox.Text)))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Leaving a box commits just as Enter does, so an edit is never left pending.
        /// </summary>
        private void TextInputLostFocusHandler(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                AudiogramPoint point = textBox.DataContext as AudiogramPoint;
                if (point != null)
                {
                    UpdateCurvePoint(textBox, point);
                }
                else
                {
                    // If the new point text box has focus or simply has a value and was just clicked away
                    AddNewCurvePoint(textBox);
                }
            }
        }

        private void TextInputPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at key level so no spaces enter the number boxes.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /**
         * END: Event Handlers section
         */

        /**
         * Private section
         */

        private void UpdateCurvePoint(TextBox textBox, AudiogramPoint point)
        {
            // Clearing a point's box deletes that point from the curve.
            if (string.IsNullOrEmpty(textBox.Text) || string.IsNullOrWhiteSpace(textBox.Text))
            {
                Curve.ObservableCurvePoints.Remove(point);
                Curve.RaiseObservableCurvePointsChanged();
            }
            else
            {
                short newLevelVal;
                // Example: text 35 passes the range check and AdjustToValidLevel decides the
                // stored level; text 130 or abc fails and Level stays as it was.
                if (short.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out newLevelVal) &&
                    newLevelVal >= -10 && newLevelVal <= 120)
                {
                    int adjustedVal = AudiogramEditorViewModel.AdjustToValidLevel(newLevelVal);
                    // Level is assigned only when the adjusted value differs from the current one.
                    if (point.Level.CompareTo(adjustedVal) != 0)
                    {
                        point.Level = adjustedVal;
                    }
                }
                // Runs for every non-empty entry, valid or rejected, so the level change is raised
                // even when Level was left unchanged.
                point.RaiseLevelChanged();
            }
            
            // Averages are recomputed before the curves are redrawn, after both deletions and
            // edits.
            AudiogramEditorViewModel audiogramEditor = DataContext as AudiogramEditorViewModel;
            if (audiogramEditor != null)
            {
                audiogramEditor.UpdatePureToneAverages();
                audiogramEditor.RefreshCurves();
            }
        }

        private void AddNewCurvePoint(TextBox textBox)
        {
            // Empty or whitespace text adds nothing and leaves the box as it is.
            if (!string.IsNullOrEmpty(textBox.Text) && !string.IsNullOrWhiteSpace(textBox.Text))
            {
                short newLevelVal;
                if (short.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out newLevelVal) &&
                    newLevelVal >= -10 && newLevelVal <= 120)
                {
                    var point = new AudiogramPoint();
                    // The box's Tag must hold a value convertible to a 16-bit integer, and it
                    // supplies the frequency of the new point.
                    point.Frequency = Convert.ToInt16(textBox.Tag, CultureInfo.InvariantCulture);
                    point.Level = AudiogramEditorViewModel.AdjustToValidLevel(newLevelVal);
                    AudiogramEditorViewModel audiogramEditor = DataContext as AudiogramEditorViewModel;
                    if (audiogramEditor != null)
                    {
                        audiogramEditor.AddNewPointToCurve(Curve, point);
                        audiogramEditor.UpdatePureToneAverages();
                        // Adding a point turns saving on; the check only avoids setting the flag
                        // again.
                        if (!audiogramEditor.CanSaveNewAudiogram)
                        {
                            audiogramEditor.CanSaveNewAudiogram = true;
                        }
                    }
                }
                else
                {
                    // Invalid or out-of-range text is discarded by reading the bound source value
                    // back into the box.
                    var beGetter = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (beGetter != null)
                    {
                        beGetter.UpdateTarget();
                    }
                }
            }
        }

        /**
         * END: Private section
         */
    }
}
