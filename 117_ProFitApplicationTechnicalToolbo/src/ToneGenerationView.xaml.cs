/*
 * Restricts the tone generation text boxes to whole numbers from 1 to 9999. Typed and pasted input
 * are both checked by building the text the box would hold after the edit, with the current
 * selection replaced. The edit is rejected when IsTextAllowed fails for that text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for ToneGenerationView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class ToneGenerationView : UserControl
    {
        public ToneGenerationView()
        {
            InitializeComponent();
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste that carries no string data is cancelled outright.
            if (e.DataObject.GetDataPresent(typeof(String)) && e.OriginalSource is TextBox textBox)
            {
                String text = e.DataObject.GetData(typeof(String)) as String;
                string newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, text);
                if (!IsTextAllowed(newText))
                    e.CancelCommand();
            }
            else e.CancelCommand();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true stops the typed text from reaching the box.
            e.Handled = e.OriginalSource is TextBox textBox
                        && !IsTextAllowed(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text));
        }

        private bool IsTextAllowed(string text)
        {
            // For example, selecting "5" in "150" and typing "0" gives "100", which is allowed.
            // Typing a digit into "9999" gives a five-digit number, which fails the bound. "0" and
            // "12a" are also rejected.
            return int.TryParse(text, out int intText) && intText > 0 && intText < 10000;
        }
    }
}
