/*
 * Lets a view model close a dialog by setting a private attached property on the window; the
 * property's change callback copies the new value into Window.DialogResult.
 */
using System;
using System.Windows;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public static class AudiogramDialogCloser
    {
        public static void SetDialogResult(Window target, Boolean? value)
        {
            // The change callback fires only when the value actually changes, so setting the same
            // value twice has no effect the second time.
            target.SetValue(DialogResultProperty, value);
        }

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not windows are ignored.
            var window = d as Window;
            if (window != null)
                window.DialogResult = (Boolean?)e.NewValue;
        }

        private static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(Boolean?),
            typeof(AudiogramDialogCloser), new PropertyMetadata(DialogResultChanged));
    }
}
