using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Zenrovio.Shared.Controls.WPF;

using ProFit.Framework.Components;

using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// This class functions as a base class for a combo box that can operate under a standard(one item selection) or mixed(two item selections)
    /// operating mode.  The base class by default uses the IOptionAdjustmentChoice data item type. Derived classes should override the SetupDataInterpreterStrategy
    /// method to model behavior for that data type.
    /// </summary>
    public class BinauralComboBoxBase : UserControl, INotifyPropertyChanged
    {
        #region Properties and Fields.

        #region Dependency properties.

        #region CurrentSide.

        /// <summary>
        /// The current side selection that is referred to by various combo box functions.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return (FittingSide) this.GetValue(CurrentSideProperty); }
            set { this.SetValue(CurrentSideProperty, value); }
        }

        /// <summary>
        /// Register CurrentSide as a dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(BinauralComboBoxBase), new UIPropertyMetadata(FittingSide.Undefined, new PropertyChangedCallback(CurrentSidePropertyChanged)));

        /// <summary>
        /// Callback for when the CurrentSide property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void CurrentSidePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnCurrentSideChanged(e);
        }

        /// <summary>
        /// Callback for when the CurrentSide property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnCurrentSideChanged(DependencyPropertyChangedEventArgs e)
        {            
            // A side change can flip the Mode result, so bindings that show one or two drop-downs
            // must be told to re-read it.
            this.RefreshMode();
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region CrosTransmitterSide.

        /// <summary>
        /// The current side selection that is referred to by various combo box functions.
        /// </summary>
        public FittingSide CrosTransmitterSide
        {
            get { return (FittingSide) this.GetValue(CrosTransmitterSideProperty); }
            set { this.SetValue(CrosTransmitterSideProperty, value); }
        }

        /// <summary>
        /// Register CrosTransmitterSide as a dependency property.
        /// </summary>
        public static readonly DependencyProperty CrosTransmitterSideProperty = DependencyProperty.Register("CrosTransmitterSide", typeof(FittingSide), typeof(BinauralComboBoxBase), new UIPropertyMetadata(FittingSide.Undefined, new PropertyChangedCallback(CrosTransmitterSidePropertyChanged)));

        /// <summary>
        /// Callback for when the CrosTransmitterSide property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void CrosTransmitterSidePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnCrosTransmitterSideChanged(e);
        }

        /// <summary>
        /// Callback for when the CrosTransmitterSide property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnCrosTransmitterSideChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any transmitter side other than Undefined forces Standard mode, so a change here has
            // to re-evaluate Mode.
            this.RefreshMode();
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region AllowKeyboardInput.

        /// <summary>
        /// Property that indicates whether keyboard input is allowed.
        /// </summary>
        public bool AllowKeyboardInput
        {
            get { return (bool)this.GetValue(AllowKeyboardInputProperty); }
            set { this.SetValue(AllowKeyboardInputProperty, value); }
        }

        /// <summary>
        /// Register AllowKeyboardInput as a dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowKeyboardInputProperty = DependencyProperty.Register("AllowKeyboardInput", typeof(bool), typeof(BinauralComboBoxBase), new UIPropertyMetadata(true));

        #endregion

        //-------------------------------------------------------------------------------------

        #region Items and selected item for the right (FittingSide.Right) and left selections.

        #region RightItemsSource.

        /// <summary>
        /// The item source for the right item.
        /// </summary>
        public IEnumerable<object> RightItemsSource
        {
            get { return (IEnumerable<object>)this.GetValue(RightItemsSourceProperty); }
            set { this.SetValue(RightItemsSourceProperty, value); }
        }

        /// <summary>
        /// Register RightItemsSource as a dependency property.
        /// </summary>
        public static readonly DependencyProperty RightItemsSourceProperty = DependencyProperty.Register("RightItemsSource", typeof(IEnumerable<object>), typeof(BinauralComboBoxBase), new UIPropertyMetadata(null, new PropertyChangedCallback(RightItemsSourcePropertyChanged)));

        /// <summary>
        /// Callback for when the RightItemsSource property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void RightItemsSourcePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnRightItemsSourceChanged(e);
        }

        /// <summary>
        /// Callback for when the RightItemsSource property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnRightItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Raising a change for the selected item makes the inner combo boxes re-read it
            // against the new item list; without it the selection can stay blank after the list is
            // replaced.
            this.RaisePropertyChanged(nameof(RightSelectedItem));   // This is needed to initialize the selected item for the right item.  
            // Mode compares the two item lists step by step, so a new list can switch between
            // Standard and Mixed.
            this.RefreshMode();
            this.RefreshDisplayStrings();
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region LeftItemsSource.

        /// <summary>
        /// The item source for the left item.
        /// </summary>
        public IEnumerable<object> LeftItemsSource
        {
            get { return (IEnumerable<object>)this.GetValue(LeftItemsSourceProperty); }
            set { this.SetValue(LeftItemsSourceProperty, value); }
        }

        /// <summary>
        /// Register LeftItemsSource as a dependency property.
        /// </summary>
        public static readonly DependencyProperty LeftItemsSourceProperty = DependencyProperty.Register("LeftItemsSource", typeof(IEnumerable<object>), typeof(BinauralComboBoxBase), new UIPropertyMetadata(null, new PropertyChangedCallback(LeftItemsSourcePropertyChanged)));

        /// <summary>
        /// Callback for when the LeftItemsSource property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void LeftItemsSourcePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnLeftItemsSourceChanged(e);
        }

        /// <summary>
        /// Callback for when the LeftItemsSource property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnLeftItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same as the right side: the inner combo box re-reads the selected item once its new
            // list is in place.
            this.RaisePropertyChanged(nameof(LeftSelectedItem));  // This is needed to initialize the selected item for the left item.  
            this.RefreshMode();
            this.RefreshDisplayStrings();
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region RightSelectedItem.

        /// <summary>
        /// Selected item for the right (FittingSide.Right) side.
        /// </summary>
        public object RightSelectedItem
        {
            get { return this.GetValue(RightSelectedItemProperty); }
            set { this.SetValue(RightSelectedItemProperty, value); }
        }

        /// <summary>
        /// Register RightSelectedItem as a dependency property.
        /// </summary>
        public static readonly DependencyProperty RightSelectedItemProperty = DependencyProperty.Register("RightSelectedItem", typeof(object), typeof(BinauralComboBoxBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(RightSelectedItemPropertyChanged)));

        /// <summary>
        /// Callback for when the RightSelectedItem property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void RightSelectedItemPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnRightSelectedItemChanged(e);
        }

        /// <summary>
        /// Callback for when the RightSelectedItem property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnRightSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            // Display strings are refreshed before Mode so the text is current when the Standard
            // or Mixed layout is chosen.
            this.RefreshDisplayStrings();
            this.RefreshMode();
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region LeftSelectedItem.

        /// <summary>
        /// Selected item for the left (FittingSide.Left) side.
        /// </summary>
        public object LeftSelectedItem
        {
            get { return this.GetValue(LeftSelectedItemProperty); }
            set { this.SetValue(LeftSelectedItemProperty, value); }
        }

        /// <summary>
        /// Register LeftSelectedItem as a dependency property.
        /// </summary>
        public static readonly DependencyProperty LeftSelectedItemProperty = DependencyProperty.Register("LeftSelectedItem", typeof(object), typeof(BinauralComboBoxBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(LeftSelectedItemPropertyChanged)));

        /// <summary>
        /// Callback for when the LeftSelectedItem property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void LeftSelectedItemPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnLeftSelectedItemChanged(e);
        }

        /// <summary>
        /// Callback for when the LeftSelectedItem property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnLeftSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RefreshDisplayStrings();
            this.RefreshMode();
        }

        #endregion

        #endregion

        //-------------------------------------------------------------------------------------

        #region IsEnabled for the right (FittingSide.Right) and left selections.

        #region IsLeftEnabled: Toggles whether the Left selection is enabled.

        /// <summary>
        /// Toggles whether the Left selection is enabled.
        /// </summary>
        public bool IsLeftEnabled
        {
            get { return (bool)this.GetValue(IsLeftEnabledProperty); }
            set { this.SetValue(IsLeftEnabledProperty, value); }
        }

        /// <summary>
        /// Register IsLeftEnabled as a dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLeftEnabledProperty = DependencyProperty.Register("IsLeftEnabled", typeof(bool), typeof(BinauralComboBoxBase), new UIPropertyMetadata(true, new PropertyChangedCallback(IsLeftEnabledPropertyChanged)));

        /// <summary>
        /// Callback for when the IsLeftEnabled property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void IsLeftEnabledPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnIsLeftEnabledChanged(e);
        }

        /// <summary>
        /// Callback for when the IsLeftEnabled property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnIsLeftEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            // Mode counts a difference in the enabled flags as a difference in selection, so
            // toggling either side can switch to Mixed.
            this.RefreshMode();
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region IsRightEnabled: Toggles whether the Right selection is enabled.

        /// <summary>
        /// Toggles whether the Right selection is enabled.
        /// </summary>
        public bool IsRightEnabled
        {
            get { return (bool)this.GetValue(IsRightEnabledProperty); }
            set { this.SetValue(IsRightEnabledProperty, value); }
        }

        /// <summary>
        /// Register IsRightEnabled as a dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRightEnabledProperty = DependencyProperty.Register("IsRightEnabled", typeof(bool), typeof(BinauralComboBoxBase), new UIPropertyMetadata(true, new PropertyChangedCallback(IsRightEnabledPropertyChanged)));

        /// <summary>
        /// Callback for when the IsRightEnabled property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void IsRightEnabledPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnIsRightEnabledChanged(e);
        }

        /// <summary>
        /// Callback for when the IsRightEnabled property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnIsRightEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RefreshMode();
        }

        #endregion

        #endregion

        //-------------------------------------------------------------------------------------

        #region ToolTips

        #region StandardToolTip: The tool tip for when the control is in Stanard mode.

        /// <summary>
        /// The tool tip for when the control is in Stanard mode.
        /// </summary>
        public string StandardToolTip
        {
            get { return (string)this.GetValue(StandardToolTipProperty); }
            set { this.SetValue(StandardToolTipProperty, value); }
        }

        /// <summary>
        /// Register StandardToolTip as a dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardToolTipProperty = DependencyProperty.Register("StandardToolTip", typeof(string), typeof(BinauralComboBoxBase), new UIPropertyMetadata(null, new PropertyChangedCallback(StandardToolTipPropertyChanged)));

        /// <summary>
        /// Callback for when the StandardToolTip property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void StandardToolTipPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnStandardToolTipChanged(e);
        }

        /// <summary>
        /// Callback for when the StandardToolTip property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnStandardToolTipChanged(DependencyPropertyChangedEventArgs e)
        {
            // Bindings here go through INotifyPropertyChanged on this control as well, so the
            // dependency property change is echoed as a PropertyChanged event.
            this.RaisePropertyChanged(() => this.StandardToolTip);
        }

        #endregion

        //-------------------------------------------------------------------------------------

        #region MixedLeftToolTip and MixedRightToolTip: The tool tips for the left and right sections when in Mixed mode.

        /// <summary>
        /// The tool tip for the left section when in Mixed mode.
        /// </summary>
        public string MixedLeftToolTip
        {
            get { return (string)this.GetValue(MixedLeftToolTipProperty); }
            set { this.SetValue(MixedLeftToolTipProperty, value); }
        }

        /// <summary>
        /// Register MixedLeftToolTip as a dependency property.
        /// </summary>
        public static readonly DependencyProperty MixedLeftToolTipProperty = DependencyProperty.Register("MixedLeftToolTip", typeof(string), typeof(BinauralComboBoxBase), new UIPropertyMetadata(null, new PropertyChangedCallback(MixedLeftToolTipPropertyChanged)));

        /// <summary>
        /// Callback for when the MixedLeftToolTip property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void MixedLeftToolTipPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnMixedLeftToolTipChanged(e);
        }

        /// <summary>
        /// Callback for when the MixedLeftToolTip property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnMixedLeftToolTipChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => this.MixedLeftToolTip);
        }

        /// <summary>
        /// The tool tip for the right section when in Mixed mode.
        /// </summary>
        public string MixedRightToolTip
        {
            get { return (string)this.GetValue(MixedRightToolTipProperty); }
            set { this.SetValue(MixedRightToolTipProperty, value); }
        }

        /// <summary>
        /// Register MixedRightToolTip as a dependency property.
        /// </summary>
        public static readonly DependencyProperty MixedRightToolTipProperty = DependencyProperty.Register("MixedRightToolTip", typeof(string), typeof(BinauralComboBoxBase), new UIPropertyMetadata(null, new PropertyChangedCallback(MixedRightToolTipPropertyChanged)));

        /// <summary>
        /// Callback for when the MixedRightToolTip property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void MixedRightToolTipPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnMixedRightToolTipChanged(e);
        }

        /// <summary>
        /// Callback for when the MixedRightToolTip property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnMixedRightToolTipChanged(DependencyPropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => this.MixedRightToolTip);
        }

        #endregion

        #region FallbackText

        /// <summary>
        /// String to display when the resolved binding for the displayed string is null or invalid combination.
        /// </summary>
        public string FallbackText
        {
            get { return (string)this.GetValue(FallbackTextProperty); }
            set { this.SetValue(FallbackTextProperty, value); }
        }

        /// <summary>
        /// Register FallbackText as a dependency property.
        /// </summary>
        public static readonly DependencyProperty FallbackTextProperty = DependencyProperty.Register("FallbackText", typeof(string), typeof(BinauralComboBoxBase), new UIPropertyMetadata(String.Empty));

        #endregion

        #endregion

        //-------------------------------------------------------------------------------------
        
        #region Other dependency properties.

        #region AutomationIdBase

        /// <summary>
        /// The base part of an automation Id that will be assigned to the top level and inner controls.
        /// </summary>
        public string AutomationIdBase
        {
            get { return (string)this.GetValue(AutomationIdBaseProperty); }
            set { this.SetValue(AutomationIdBaseProperty, value); }
        }

        /// <summary>
        /// Register AutomationIdBase as a dependency property.
        /// </summary>
        public static readonly DependencyProperty AutomationIdBaseProperty = DependencyProperty.Register("AutomationIdBase", typeof(string), typeof(BinauralComboBoxBase), new UIPropertyMetadata(String.Empty, new PropertyChangedCallback(AutomationIdBaseChanged)));

        /// <summary>
        /// Callback for when the AutomationIdBase property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void AutomationIdBaseChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).OnAutomationIdBaseChanged(e);
        }

        /// <summary>
        /// Callback for when the AutomationIdBase property changes.
        /// </summary>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        private void OnAutomationIdBaseChanged(DependencyPropertyChangedEventArgs e)
        {
            // Echoed as PropertyChanged so templates that build inner automation ids from this
            // value pick up the change.
            this.RaisePropertyChanged(() => this.AutomationIdBase);
        }

        #endregion

        #region DataFormat

        /// <summary>
        /// Oneof the types defined in BinauralComboBoxDataType that represents the structure of the BinauralComboBox.
        /// </summary>
        public BinauralComboBoxDataType DataFormat
        {
            get { return (BinauralComboBoxDataType)this.GetValue(DataFormatProperty); }
            set { this.SetValue(DataFormatProperty, value); }
        }

        /// <summary>
        /// Register DataFormat as a dependency property.
        /// </summary>
        public static readonly DependencyProperty DataFormatProperty = DependencyProperty.Register("DataFormat", typeof(BinauralComboBoxDataType), typeof(BinauralComboBoxBase), new UIPropertyMetadata(BinauralComboBoxDataType.IOptionAdjustmentChoice, new PropertyChangedCallback(DataFormatPropertyChanged)));

        /// <summary>
        /// Callback for when the DataFormat property changes.
        /// </summary>
        /// <param name="sender">Datatype: DependencyObject: The object that the callback is being called for.</param>
        /// <param name="e">Datatype: DependencyPropertyChangedEventArgs: Arguments that describe what changed.</param>
        public static void DataFormatPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BinauralComboBoxBase)sender).SetupDataInterpreterStrategy();
        }

        #endregion

        #region FixSelectedIndex

        /// <summary>
        /// This fixes a problem we can have if the items source is being filled on load. If this is true and we do not have a selected index on load, we try to map the selected item to an index and select it.
        /// </summary>
        public bool FixSelectedIndex
        {
            get { return (bool)this.GetValue(FixSelectedIndexProperty); }
            set { this.SetValue(FixSelectedIndexProperty, value); }
        }

        /// <summary>
        /// Register FixSelectedIndex as a dependency property.
        /// </summary>
        public static readonly DependencyProperty FixSelectedIndexProperty = DependencyProperty.Register("FixSelectedIndex", typeof(bool), typeof(BinauralComboBoxBase), new UIPropertyMetadata(false));

        #endregion

        #endregion

        #endregion

        #region Non-dependency properties.

        #region LeftDisplayString

        /// <summary>
        /// Return a string representation of the left selection.
        /// </summary>
        public string LeftDisplayString
        {
            // Follows whatever strategy DataFormat selected; the default strategy returns null for
            // a null selection.
            get { return DataInterpreter.GetDisplayString(this.LeftSelectedItem); }
        }
        #endregion

        #region RightDisplayString

        /// <summary>
        /// Return a string representation of the right selection.
        /// </summary>
        public string RightDisplayString
        {
            get { return DataInterpreter.GetDisplayString(this.RightSelectedItem); }
        }
        #endregion

        #region Mode

        /// <summary>
        /// Mode the combo box is operating in.
        /// </summary>
        public BinauralComboBoxMode Mode
        {
            get
            {
                // Standard wins when only one side is fitted, when a transmitter side is set, or
                // when both selections and both item lists match. Operator precedence groups the
                // last two: (!different && !tapersDifferent) || cros. For example, a left-only
                // fitting with different items on each side still shows one drop-down.
                if (this.CurrentSide.IsSingleSide()                                                     // Single side only.
                    || (!SelectionsAreDifferent() && !this.TapersAreDifferent() || this.CrosTransmitterSide != FittingSide.Undefined))   // Selections are the same.
                {       
                    return BinauralComboBoxMode.Standard;                                               // Standard mode
                }

                // Reached only for two sides with no transmitter, where either the selections or
                // the item lists differ.
                return BinauralComboBoxMode.Mixed;                                                      // Two dufferent selections present, so in mixed mode.
            }
        }
        #endregion
        #endregion

        #region Other fields.

        /// <summary>
        /// Handles data interpretation for the combo box.
        /// </summary>
        protected IBinauralComboBoxDataInterpreter DataInterpreter;

        #endregion

        #endregion

        #region Public methods.

        /// <summary>
        /// Constructor.
        /// </summary>
        public BinauralComboBoxBase()
        {
            // Setup the interpretation of the data item type.
            this.SetupDataInterpreterStrategy();
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        /// <summary>
        /// Manually update the displayed tool tips and strings.
        /// </summary>
        public void RefreshDisplayStrings()
        {
            // These properties are computed and have no storage, so they only update when this is
            // raised explicitly.
            this.RaisePropertyChanged(() => this.LeftDisplayString);
            this.RaisePropertyChanged(() => this.RightDisplayString);
        }

        /// <summary>
        /// Refresh the mode visibility.
        /// </summary>
        public void RefreshMode()
        {
            // The item sources are raised again with Mode so that templates switching between one
            // and two drop-downs rebind their lists along with the layout.
            this.RaisePropertyChanged(() => this.LeftItemsSource);
            this.RaisePropertyChanged(() => this.RightItemsSource);
            this.RaisePropertyChanged(() => this.Mode);
        }

        /// <summary>
        /// Handle SelectionChanged events to make sure we set selection properly (that it is selected and vice versa).
        /// </summary>
        protected void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // Keeps the choice object's own IsSelected flag in step with the drop-down; the
                // flag is only ever set to true here, never cleared on the previously selected
                // item.
                if (comboBox.SelectedItem is IOptionAdjustmentChoice iOAC && !iOAC.IsSelected)
                    iOAC.IsSelected = true;
            }
        }

        /// <summary>
        /// Maps selected items of inner combo boxes to their index when the control becomes visible.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
            // Only runs when the control becomes visible and the option is turned on. An inner
            // combo box can hold a SelectedItem with SelectedIndex -1 when its list was filled
            // after the item was set.
            if (this.IsVisible && this.FixSelectedIndex)
            {
                //This is our way of protecting in the event we do not have a selected index, but have a selected item.  So we find the index and set it.
                foreach (ComboBox destination in this.FindVisualDescendants<ComboBox>().Where(x => x.ItemsSource != null && x.SelectedIndex == -1 && x.SelectedItem != null))
                {
                    // IndexOf uses the items' Equals, so an item that is equal to a list entry but
                    // not the same object still maps to an index; if no entry matches, this sets
                    // -1 again.
                    destination.SelectedIndex = destination.ItemsSource.OfType<object>().ToList().IndexOf(destination.SelectedItem);
                }
            }
        }
        #endregion

        #region Protected methods.

        /// <summary>
        /// Determines whether both the right (FittingSide.Right) and left selection items are the same item.
        /// </summary>
        /// <returns>Whether the right and left selections are different.</returns>
        private bool SelectionsAreDifferent()
        {
            // Two null selections count as the same, which on its own leaves Standard mode
            // possible.
            if (this.LeftSelectedItem == null && this.RightSelectedItem == null)
                return false;

            // Exactly one null selection always counts as different; the interpreter strategies
            // are never handed a null here.
            if (this.LeftSelectedItem == null || this.RightSelectedItem == null)
                return true;

            // The same item with different enabled flags on the two sides still counts as
            // different, so Mixed mode can show each side's enabled state.
            return DataInterpreter.SelectionsAreDifferent(this.LeftSelectedItem, this.RightSelectedItem)
                || this.IsLeftEnabled != this.IsRightEnabled;
        }

        /// <summary>
        /// Determines whether we have different items selected, or we have the same item, but with different enabled properties.  Expects that the item sources are in the same order and have the same items.
        /// </summary>
        /// <returns>Whether we have two different choices for any of the chocies in our item sources.</returns>
        private bool TapersAreDifferent()
        {
            // Missing lists or lists of different length count as different, so the strategies
            // only ever compare lists of equal length, indexed step by step.
            if (this.LeftItemsSource == null || this.RightItemsSource == null || this.LeftItemsSource.Count() != this.RightItemsSource.Count())
                return true;

            return DataInterpreter.TapersAreDifferent(this.LeftItemsSource, this.RightItemsSource);
        }

        /// <summary>
        /// Setup the data format interpretation strategy for the combo box.
        /// </summary>
        protected virtual void SetupDataInterpreterStrategy()
        {
            // Runs from the constructor and again whenever DataFormat changes. Derived classes
            // override this to add formats, such as the fitting formula strategy.
            switch (this.DataFormat)
            {
                case BinauralComboBoxDataType.IOptionAdjustmentChoice:
                    this.DataInterpreter = new IOptionAdjustmentChoiceInterpreterStrategy();
                    break;

                case BinauralComboBoxDataType.String:
                    this.DataInterpreter = new StringInterpreterStrategy();
                    break;

                default:
                    // An unmapped format fails when DataFormat is set, rather than later when
                    // items are compared.
                    throw new NotImplementedException("This DataFormat does not have a data interpreter strategy associated with it.");
            }
        }

        /// <summary>
        /// Disallow handling of keyboard input.
        /// </summary>
        /// <param name="e">The input event argument.</param>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (this.AllowKeyboardInput)
            {
                base.OnPreviewKeyDown(e);
            }
            else
            {
                // Marking the preview handled stops the event before the inner combo boxes see it,
                // so arrow keys cannot change the selection.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Disallow handling of keyboard input.
        /// </summary>
        /// <param name="e">The input event argument.</param>
        protected override void OnPreviewKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            if (this.AllowKeyboardInput)
            {
                base.OnPreviewKeyUp(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Disallow preview mouse wheel event.
        /// </summary>
        /// <param name="e">The input event argument.</param>
        protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            // The wheel is governed by AllowKeyboardInput as well, because scrolling over a closed
            // combo box would change its selection.
            if (this.AllowKeyboardInput)
            {
                base.OnPreviewMouseWheel(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members and helper methods

        /// <summary>Triggered when a property of this class is changed.</summary>
        /// <seealso cref="INotifyPropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A helper method to set the field backing the property and raise an event if the value has changed.
        /// The event is only raised if the existing value and the passed in value are not equal.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="storage">A reference to the backing field for the property.</param>
        /// <param name="value">The value to assign to the field.</param>
        /// <param name="propertyExpression">An expression containing the target property to raise changed events for.</param>
        /// <returns>True if the property changed, false otherwise.</returns>
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> propertyExpression)
        {
            return this.SetProperty(ref storage, value, this.ExtractPropertyName(propertyExpression));
        }

        /// <summary>
        /// A helper method to set the field backing the property and raise an event if the value has changed.
        /// The event is only raised if the existing value and the passed in value are not equal.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="storage">A reference to the backing field for the property.</param>
        /// <param name="value">The value to assign to the field.</param>
        /// <param name="propertyName">The name of the target property.  Use nameof instead of a string for this parameter.</param>
        /// <returns>True if the property changed, false otherwise.</returns>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            bool isPropertyChanged = false;

            // object.Equals handles nulls on either side, so null to null raises nothing.
            if (!Equals(storage, value))
            {
                storage = value;
                this.OnPropertyChanged(propertyName);
                isPropertyChanged = true;
            }

            return isPropertyChanged;
        }

        /// <summary>
        /// The event called when this object is changed. This may need to be made public for
        /// some view models where the event isn't automatically raised when a property
        /// changes.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed between the check and the call cannot leave a
            // null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event for each of the passed property names.
        /// </summary>
        /// <param name="propertyNames">The names of the changed properties.</param>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                this.OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event for the passed property names.
        /// Expects a lambda expression for a clean syntax: 
        /// RaisePropertyChanged((() => Model));
        /// This method uses Reflection, so should be used with care on the UI thread.  
        /// This method is useful when we want the strong typing offered by the lamdba expression syntax above, 
        /// versus providing a sting argument which is error prone to typos moving forward.
        /// </summary>
        /// <typeparam name="T">The type of the Expression.</typeparam>
        /// <param name="propertyExpresssion">The name of the changed property</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpresssion)
        {
            string propertyName = this.ExtractPropertyName(propertyExpresssion); 
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Extracts the name from an Expression.ExctractPropertyName.
        /// Raises the PropertyChanged event for the passed property names.
        /// Expects a lambda expression for a clean syntax, which I prefer. 
        /// This method uses reflection, so is more expensive, and should be used with discretion in code.
        /// </summary>
        /// <typeparam name="T">The type of the expression.</typeparam>
        /// <param name="propertyExpresssion">The name of the changed property</param>
        protected string ExtractPropertyName<T>(Expression<Func<T>> propertyExpresssion)
        {
            if (propertyExpresssion == null)
            {
                // The parameter name reported here is spelled differently from the actual
                // parameter name.
                throw new ArgumentNullException("propertyExpression");
            }

            var memberExpression = propertyExpresssion.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            var propInfo = memberExpression.Member as PropertyInfo;
            if (propInfo == null)
            {
                throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
            }

            var getMethod = propInfo.GetGetMethod(true);
            if (getMethod == null)
            {
                // this shouldn't happen - the expression would reject the property before reaching this far
                throw new ArgumentException("The referenced property does not have a get method.", "propertyExpression");
            }

            if (getMethod.IsStatic)
            {
                throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
            }

            // Only the member name is returned, so any instance property expression works,
            // including one on another object.
            return memberExpression.Member.Name;
        }
        #endregion
    }
}
