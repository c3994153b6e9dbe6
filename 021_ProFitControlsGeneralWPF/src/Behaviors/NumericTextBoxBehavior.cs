/*
 * Restricts a TextBox to ASCII digits by rejecting typed and pasted text that does not match the
 * digit pattern. The regex checks each inserted piece, not the box's resulting contents.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.Behaviors
{
  public class NumericTextBoxBehavior : Behavior<TextBox>
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.PreviewTextInput += OnPreviewTextInput;
      DataObject.AddPastingHandler(AssociatedObject, OnPaste);
    }

    protected override void OnDetaching()
    {
      AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
      DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
      base.OnDetaching();
    }

    const string RegexForValidInput = @"^[0-9]*$";

    /// <summary>
    /// Pasting 12a is cancelled as a whole rather than trimmed, and clipboard data with no text
    /// format is always refused.
    /// </summary>
    private static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
      if (e.DataObject.GetDataPresent(DataFormats.Text))
      {
        if (!IsValid(Convert.ToString(e.DataObject.GetData(DataFormats.Text), CultureInfo.CurrentCulture)))
        {
          e.CancelCommand();
        }
      }
      else
      {
        e.CancelCommand();
      }
    }

    /// <summary>
    /// Setting Handled stops the typed text from reaching the TextBox, for example a minus sign or
    /// a decimal point.
    /// </summary>
    private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !IsValid(e.Text);
    }

    private static bool IsValid(string newText)
    {
      return Regex.IsMatch(newText, RegexForValidInput);
    }
  }
}
