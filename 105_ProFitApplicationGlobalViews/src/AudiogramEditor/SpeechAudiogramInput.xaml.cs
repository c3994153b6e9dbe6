/*
 * Turns what the user types into speech-test text boxes into values on the
 * AudiogramEditorViewModel found in the DataContext. Each text box carries a SpeechType in its
 * Tag, which picks the view-model property it edits. Keystrokes are filtered to digits plus a
 * leading minus. A value is committed on Enter or when the box loses focus, and Space clears it.
 * Committing checks the number against a range that depends on the speech type. It then writes the
 * value, restores the bound text, or clears the property when the box is empty.
 */
using Zenrovio.AudiogramModule.Data;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Interaction logic for SpeechAudiogramInput.xaml.
    /// </summary>
    public partial class SpeechAudiogramInput : UserControl
    {
        // ----------------------------------------------------------------------
        #region Constructors and Destructor
        // ----------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the SpeechAudiogramInput class.
        /// </summary>
        public SpeechAudiogramInput()
        {
            InitializeComponent();
        }

        #endregion Constructors and Destructor

        // ----------------------------------------------------------------------
        #region Methods
        // ----------------------------------------------------------------------

        /// <summary>
        /// Handles KeyDown on the textbox.
        /// </summary>
        /// <param name="sender">Sender (is textbox).</param>
        /// <param name="e">Key arguments.</param>
        void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Events from anything other than a TextBox are ignored and left unhandled.
            TextBox tb = sender as TextBox;
            if (tb != null)
             {
                 // Enter and Return are the same Key value in WPF, so this test is true for a
                 // single key.
                 if ((e.Key == Key.Enter) || (e.Key == Key.Return))
                 {
                     // Accept current value in data container.
                     UpdateSpeechPoint(tb);
                     // Marking the key handled stops it from reaching handlers that skip handled
                     // events.
                     e.Handled = true;
                 }
                 else if (e.Key == Key.Space)
                 {
                     // Space clears the value instead of typing a character.
                     DeleteSpeechPoint(tb);
                     e.Handled = true;
                 }
             }
        }
        
        /// <summary>
        /// Handles PreviewTextInput on the textbox ensuring numeric input only.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Text input arguments.</param>
        void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            // Only allow numbers input.
            TextBox tb = sender as TextBox;
            Int16 result;
            // With a sender that is not a TextBox, nothing is marked handled and the input passes
            // through unfiltered.
            if (tb != null)
            {
                // e.Text holds the characters of one input event, usually just one. Any digit
                // parses; a letter, sign, space or separator does not.
                if (!Int16.TryParse(e.Text, out result))
                {
                    // Allow minus sign at first character.
                    if (!e.Text.Equals("-") || !(string.IsNullOrEmpty(tb.Text)))
                    {
                        // A minus sign is accepted only while the box is empty, and every other
                        // non-numeric input is blocked. Example: with the box empty, "-" passes;
                        // with "5" in it, "-" is rejected.
                        e.Handled = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles the LostFocus on the textbox.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed event arguments.</param>
        void TextInputLostFocusHandler(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Leaving the box commits just as Enter does, so a value that is typed and then tabbed
            // away from is checked too.
            if (tb != null)
            {
                // Accept current value in data container.
                UpdateSpeechPoint(tb);
            }
        }

        /// <summary>
        /// Handles Preview Key Down events.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Key arguments.</param>
        void TextInputPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed here, before the box sees it, so it never lands in the text; it
            // clears the value here.
            if (e.Key == Key.Space)
            {
                // Space is reserved to clear the speech test item.
                DeleteSpeechPoint(sender as TextBox);
                // Handled is set even when the sender is not a TextBox, in which case
                // DeleteSpeechPoint does nothing.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Update speech point in view model to reflect changes.
        /// </summary>
        /// <param name="textBox">Text box.</param>
        private void UpdateSpeechPoint(TextBox textBox)
        {
            // Update the current value in the view model.
            var viewModel = DataContext as AudiogramEditorViewModel;

            // IsNullOrWhiteSpace alone already covers the empty case. Blank or whitespace-only
            // text counts as a request to clear the value.
            if (!string.IsNullOrEmpty(textBox.Text) && !string.IsNullOrWhiteSpace(textBox.Text))
            {
                Int16 value;
                // Parsing uses the invariant culture and the Int16 range, so text such as "40000"
                // fails here and is treated like an out-of-range value.
                var isNumber = Int16.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                // Tag must hold a boxed SpeechType; any other Tag, including null, makes this
                // unboxing throw.
                var speechType = (SpeechType)textBox.Tag;

                // The default range of -10 to 130 applies to every MCL, UCL, SRT and
                // presentation-level entry.
                var minvalue = -10;
                var maxValue = 130;
                // Only the three word-recognition percentage fields are narrowed to 0 to 100.
                if (speechType == SpeechType.WrBin || speechType == SpeechType.WrLeft || speechType == SpeechType.WrRight)
                {
                    minvalue = 0;
                    maxValue = 100;
                }

                // Bounds are inclusive. Example: "130" for MclLeft is stored, but "131" is not;
                // "100" for WrLeft is stored, but "101" and "-5" are not.
                if (isNumber && (value >= minvalue) && (value <= maxValue))
                {
                    // A valid number is dropped without resetting the box when there is no view
                    // model.
                    if (viewModel != null)
                    {
                        // Each case writes the parsed value to the matching view-model property. A
                        // SpeechType missing from this switch passes the checks but writes
                        // nothing.
                        switch ((SpeechType)textBox.Tag)
                        {
                            // Example: a box tagged MclLeft holding "65" sets SpeechMclLeft to 65.
                            case SpeechType.MclLeft:
                                viewModel.SpeechMclLeft = value;
                                break;

                            case SpeechType.MclRight:
                                viewModel.SpeechMclRight = value;
                                break;


                            case SpeechType.MclBinLeft:
                                viewModel.SpeechMclBinauralLeft = value;
                                break;

                            case SpeechType.MclBinRight:
                                viewModel.SpeechMclBinauralRight = value;
                                break;

                            case SpeechType.UclLeft:
                                viewModel.SpeechUclLeft = value;
                                break;

                            case SpeechType.UclRight:
                                viewModel.SpeechUclRight = value;
                                break;

                            case SpeechType.UclBinLeft:
                                viewModel.SpeechUclBinauralLeft = value;
                                break;

                            case SpeechType.UclBinRight:
                                viewModel.SpeechUclBinauralRight = value;
                                break;

                            case SpeechType.SrtLeft:
                                viewModel.SpeechSrtLeft = value;
                                break;

                            case SpeechType.SrtRight:
                                viewModel.SpeechSrtRight = value;
                                break;

                            case SpeechType.SrtBin:
                                viewModel.SpeechSrtBinaural = value;
                                break;

                            case SpeechType.WrLeft:
                                viewModel.SpeechWrPercentLeft = value;
                                break;

                            case SpeechType.WrRight:
                                viewModel.SpeechWrPercentRight = value;
                                break;

                            case SpeechType.WrBin:
                                viewModel.SpeechWrPercentBinaural = value;
                                break;

                            case SpeechType.WrPresentationLevelLeft:
                                viewModel.SpeechWrPresentationLevelLeft = value;
                                break;

                            case SpeechType.WrPresentationLevelRight:
                                viewModel.SpeechWrPresentationLevelRight = value;
                                break;

                            case SpeechType.WrPresentationLevelBinLeft:
                                viewModel.SpeechWrPresentationLevelBinauralLeft = value;
                                break;

                            case SpeechType.WrPresentationLevelBinRight:
                                viewModel.SpeechWrPresentationLevelBinauralRight = value;
                                break;
                        }
                    }
                }
                else
                {
                    // If the value is not within a valid range, reset textbox text.
                    var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                    // UpdateTarget copies the binding source value back into the text, so an
                    // invalid entry reverts to what the source holds. With no binding, the invalid
                    // text stays.
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();
                }
            }
            else
            {
                //  Empty value, remove from Speech Test.
                if (viewModel != null)
                {
                    // Clearing needs the view model; with none, the empty text is left as it is.
                    SetToNullValue((SpeechType)textBox.Tag, viewModel);
                }
            }
        }

        /// <summary>
        /// Removes the the speech point from the view model.
        /// </summary>
        /// <param name="textBox">Text box.</param>
        private void DeleteSpeechPoint(TextBox textBox)
        {
            // The view model is looked up from DataContext on each call, so a replaced DataContext
            // is picked up on the next key.
            var viewModel = DataContext as AudiogramEditorViewModel;
            // A null text box, as when a preview handler's sender is not a TextBox, is ignored.
            if (viewModel != null && textBox != null)
            {
                SetToNullValue((SpeechType)textBox.Tag, viewModel);
            }
        }

        /// <summary>
        /// Sets the selected speech type to null based on tag value.
        /// </summary>
        /// <param name="speechType">Speech type to clear.</param>
        /// <param name="viewModel">Audiogram editor view model.</param>
        private static void SetToNullValue(SpeechType speechType, AudiogramEditorViewModel viewModel)
        {
            // This covers the same SpeechType values as the assignment switch in
            // UpdateSpeechPoint, so every field that can be set can also be cleared. A new
            // SpeechType must be added to both switches.
            switch (speechType)
            {
                case SpeechType.MclLeft:
                    viewModel.SpeechMclLeft = null;
                    break;

                case SpeechType.MclRight:
                    viewModel.SpeechMclRight = null;
                    break;


                case SpeechType.MclBinLeft:
                    viewModel.SpeechMclBinauralLeft = null;
                    break;

                case SpeechType.MclBinRight:
                    viewModel.SpeechMclBinauralRight =null;
                    break;

                case SpeechType.UclLeft:
                    viewModel.SpeechUclLeft = null;
                    break;

                case SpeechType.UclRight:
                    viewModel.SpeechUclRight =null;
                    break;

                case SpeechType.UclBinRight:
                    viewModel.SpeechUclBinauralRight = null;
                    break;

                case SpeechType.UclBinLeft:
                    viewModel.SpeechUclBinauralLeft = null;
                    break;

                case SpeechType.SrtLeft:
                    viewModel.SpeechSrtLeft = null;
                    break;

                case SpeechType.SrtRight:
                    viewModel.SpeechSrtRight = null;
                    break;

                case SpeechType.SrtBin:
                    viewModel.SpeechSrtBinaural = null;
                    break;

                case SpeechType.WrLeft:
                    viewModel.SpeechWrPercentLeft = null;
                    break;

                case SpeechType.WrRight:
                    viewModel.SpeechWrPercentRight = null;
                    break;

                case SpeechType.WrBin:
                    viewModel.SpeechWrPercentBinaural = null;
                    break;

                case SpeechType.WrPresentationLevelLeft:
                    viewModel.SpeechWrPresentationLevelLeft = null;
                    break;

                case SpeechType.WrPresentationLevelRight:
                    viewModel.SpeechWrPresentationLevelRight = null;
                    break;

                case SpeechType.WrPresentationLevelBinLeft:
                    viewModel.SpeechWrPresentationLevelBinauralLeft = null;
                    break;

                case SpeechType.WrPresentationLevelBinRight:
                    viewModel.SpeechWrPresentationLevelBinauralRight = null;
                    break;
            }
        }

    #endregion Methods
    }
}
