using System;
using System.Windows.Data;
using Shared.Framework.MVVM;
using System.Windows;
using System.Globalization;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Convert custom buttons to their appropriate visibility
    /// </summary>
    public class MessageBoxButtonsToVisibilityConverter : IValueConverter
    {

        /// <summary>
        /// The defaults show the button only for Ok, so each XAML instance sets only the cases that
        /// differ.
        /// </summary>
        public MessageBoxButtonsToVisibilityConverter()
        {
            // set the value used when the enumeration has the OK value
            this.OnOK = System.Windows.Visibility.Visible;
            // set the value used when the enumeration has the OKCancel value
            this.OnOKCancel = System.Windows.Visibility.Collapsed;
            // set the value used when the enumeration has the AbortRetryIgnore value
            this.OnAbortRetryIgnore = System.Windows.Visibility.Collapsed;
            // set the value used when the enumeration has the YesNoCancel value
            this.OnYesNoCancel = System.Windows.Visibility.Collapsed;
            // set the value used when the enumeration has the YesNo value
            this.OnYesNo = System.Windows.Visibility.Collapsed;
            // set the value used when the enumeration has the RetryCancel value
            this.OnRetryCancel = System.Windows.Visibility.Collapsed;
            // set the value used when the enumeration has the OnCustom1 value
            this.OnCustom1 = System.Windows.Visibility.Collapsed;
            // set the value used when the enumeration has the OnCustom1Custom2 value
            this.OnCustom1Custom2 = System.Windows.Visibility.Collapsed;

        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed as int. This works for an enum whose underlying type is int,
            // and Custom1 (-1) and Custom1Custom2 (-2) are tested first because they fall outside
            // the MessageBoxButtons switch.
            if((int)value == (int)CustomMessageBoxButtons.Custom1)
            {
                return this.OnCustom1;
            }
            else if((int)value == (int)CustomMessageBoxButtons.Custom1Custom2)
            {
                return this.OnCustom1Custom2;
            }
            else
            {
                switch ((MessageBoxButtons)value)
                {
                    case MessageBoxButtons.AbortRetryIgnore:
                        return this.OnAbortRetryIgnore;
                    case MessageBoxButtons.Ok:
                        return this.OnOK;
                    case MessageBoxButtons.OkCancel:
                        return this.OnOKCancel;
                    case MessageBoxButtons.RetryCancel:
                        return this.OnRetryCancel;
                    case MessageBoxButtons.YesNo:
                        return this.OnYesNo;
                    case MessageBoxButtons.YesNoCancel:
                        return this.OnYesNoCancel;
                    // Any unknown value shows every button, so none goes missing by mistake.
                    default:   //If unknown
                        return System.Windows.Visibility.Visible;
            
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion only runs one way, from buttons to visibility.
            throw new NotSupportedException();
        }
        #region Public Properties

        public System.Windows.Visibility OnOK
        {
            get;
            set;
        }

        public System.Windows.Visibility OnOKCancel
        {
            get;
            set;
        }

        public System.Windows.Visibility OnAbortRetryIgnore
        {
            get;
            set;
        }

        public System.Windows.Visibility OnYesNoCancel
        {
            get;
            set;
        }

        public System.Windows.Visibility OnYesNo
        {
            get;
            set;
        }

        public System.Windows.Visibility OnRetryCancel
        {
            get;
            set;
        }

        public System.Windows.Visibility OnCustom1
        {
            get;
            set;
        }

        public System.Windows.Visibility OnCustom1Custom2
        {
            get;
            set;
        }
        #endregion
    }
}
