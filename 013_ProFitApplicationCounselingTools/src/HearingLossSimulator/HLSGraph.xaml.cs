using ProFit.Application.FittingViews.Graphing;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    /// <summary>
    /// Interaction logic for HLSGraph.xaml
    /// </summary>
    public partial class HLSGraph : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The graph and the sound icon boxes are declared in the XAML; this control adds no
        /// behaviour of its own beyond wiring the Stop click.
        /// </summary>
        public HLSGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Stop button declared in the XAML; it currently does nothing when clicked.
        /// </summary>
        void Stop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }

    /// <summary>
    /// A check box whose template can bind one flag that is true while the box is hovered or
    /// checked, so hover and checked states share a single visual.
    /// </summary>
    public class SoundIconCheckBox : System.Windows.Controls.CheckBox
    {
        //Create a private dependency property key
        private static readonly DependencyPropertyKey IsMouseOverOrIsCheckedPropertyKey = DependencyProperty.RegisterReadOnly
                (
                    "IsMouseOverOrIsChecked", 
                    typeof(System.Boolean), 
                    typeof(SoundIconCheckBox),
                    new FrameworkPropertyMetadata(false)
                );

        //Expose the read-only dependency property publicly
        public static readonly DependencyProperty IsMouseOverOrIsCheckedProperty =
            IsMouseOverOrIsCheckedPropertyKey.DependencyProperty;

        /// <summary>
        /// Read-only to outside code; only the event handlers below change it, through the private
        /// key.
        /// </summary>
        public Boolean IsMouseOverOrIsChecked
        {
            //Since our dependency property key is private we need a getter for 
            //the XAML
            get { return (bool)GetValue(IsMouseOverOrIsCheckedProperty); }
        }

        //Use a protected setter so that only our object can change our DP
        protected void SetIsMouseOverOrIsChecked(Boolean value)
        {
            //Our dependency property is read-only so we use the 
            //setter/key to set the value
            SetValue(IsMouseOverOrIsCheckedPropertyKey, value);
        }


        //We need to get a hook into the mouse and Checked/Unchecked events so we can set our property
        public SoundIconCheckBox()
        {
            // All four handlers recompute the same expression, so the flag stays right whichever
            // of hover or check changes first.
            MouseEnter += new System.Windows.Input.MouseEventHandler(SoundIconCheckBox_MouseEnter);
            MouseLeave += new System.Windows.Input.MouseEventHandler(SoundIconCheckBox_MouseLeave);
            this.Checked += new System.Windows.RoutedEventHandler(SoundIconCheckBox_Checked);
            this.Unchecked += new System.Windows.RoutedEventHandler(SoundIconCheckBox_Unchecked);
        }

        //When a checkbox is checked, unchecked or hovered, we update a read-only property
        //on this object which we can bind to in the template
        void SoundIconCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // A null IsChecked (the indeterminate state) counts as not checked.
            SetIsMouseOverOrIsChecked(this.IsMouseOver || (this.IsChecked.HasValue && this.IsChecked.Value));
        }

        void SoundIconCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetIsMouseOverOrIsChecked(this.IsMouseOver || (this.IsChecked.HasValue && this.IsChecked.Value));
        }

        void SoundIconCheckBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SetIsMouseOverOrIsChecked(this.IsMouseOver || (this.IsChecked.HasValue && this.IsChecked.Value));
        }

        void SoundIconCheckBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // On MouseLeave IsMouseOver is already false, so the flag then follows IsChecked
            // alone.
            SetIsMouseOverOrIsChecked(this.IsMouseOver || (this.IsChecked.HasValue && this.IsChecked.Value));
        }
    }

}
