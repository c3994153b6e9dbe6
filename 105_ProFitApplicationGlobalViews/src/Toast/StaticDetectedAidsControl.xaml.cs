/*
 * Code-behind that only exposes dependency properties for the header, body text, button label and
 * command, error text and detail, and a visual-identification flag. No property has a change
 * callback, so the class itself never reacts to their values.
 */
using System.Windows;
using System.Windows.Controls;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for StaticDetectedAidsControl.xaml
    /// </summary>
    public partial class StaticDetectedAidsControl : UserControl
    {
        public StaticDetectedAidsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// XAML and bindings set these values through SetValue directly and bypass the CLR
        /// wrappers, so logic added to a wrapper's setter would not run for them; such logic
        /// belongs in a PropertyMetadata callback.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register("HeaderText", typeof(string), typeof(StaticDetectedAidsControl), new PropertyMetadata(null));
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        /// <summary>
        /// All text properties default to null until they are set or bound.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(StaticDetectedAidsControl), new PropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register("ButtonText", typeof(string), typeof(StaticDetectedAidsControl), new PropertyMetadata(null));
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        /// <summary>
        /// Registered as DelegateCommand rather than ICommand, so only a DelegateCommand or a
        /// subclass can be assigned, and WPF rejects values of other command types.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty =
            DependencyProperty.Register("ButtonCommand", typeof(DelegateCommand), typeof(StaticDetectedAidsControl), new PropertyMetadata(null));
        public DelegateCommand ButtonCommand
        {
            get { return (DelegateCommand)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register("ErrorText", typeof(string), typeof(StaticDetectedAidsControl), new PropertyMetadata(null));
        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public static readonly DependencyProperty ErrorDetailProperty =
            DependencyProperty.Register("ErrorDetail", typeof(string), typeof(StaticDetectedAidsControl), new PropertyMetadata(null));
        public string ErrorDetail
        {
            get { return (string)GetValue(ErrorDetailProperty); }
            set { SetValue(ErrorDetailProperty, value); }
        }

        /// <summary>
        /// The only property that is neither a string nor a command, and it defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsRequestingVisualIdentificationProperty =
            DependencyProperty.Register("IsRequestingVisualIdentification", typeof(bool), typeof(StaticDetectedAidsControl), new PropertyMetadata(false));
        public bool IsRequestingVisualIdentification
        {
            get { return (bool)GetValue(IsRequestingVisualIdentificationProperty); }
            set { SetValue(IsRequestingVisualIdentificationProperty, value); }
        }
    }
}
