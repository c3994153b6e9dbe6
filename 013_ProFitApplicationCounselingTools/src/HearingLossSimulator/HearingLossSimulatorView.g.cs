namespace ProFit.Application.CounselingTools.HearingLossSimulator {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// HearingLossSimulatorView
    /// </summary>
    public partial class HearingLossSimulatorView : System.Windows.Controls.UserControl, System.IDisposable, System.Windows.Markup.IComponentConnector {
        #line hidden
        
        #line 28 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Grid OutsideContainer;
        
        #line default
        #line hidden
        
        #line 40 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Grid graphView;
        
        #line default
        #line hidden
        
        #line 42 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal ProFit.Application.FittingViews.Graphing.GraphControl hlsGraph;
        
        #line default
        #line hidden
        
        #line 60 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Button Stop;
        
        #line default
        #line hidden
        
        #line 84 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox cellPhoneSoundIcon;
        
        #line default
        #line hidden
        
        #line 103 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox childSoundIcon;
        
        #line default
        #line hidden
        
        #line 123 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox faucetSoundIcon;
        
        #line default
        #line hidden
        
        #line 142 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox lawnmowerSoundIcon;
        
        #line default
        #line hidden
        
        #line 161 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox manSoundIcon;
        
        #line default
        #line hidden
        
        #line 181 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox taxiSoundIcon;
        
        #line default
        #line hidden
        
        #line 201 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox treeSoundIcon;
        
        #line default
        #line hidden
        
        #line 220 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal SoundIconCheckBox womanSoundIcon;
        
        #line default
        #line hidden
        
        #line 243 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal DrawingUserControl _drawingUserControl;
        
        #line default
        #line hidden
        
        #line 339 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton PatientAudiogramIndicator;
        
        #line default
        #line hidden
        
        #line 365 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton NormalAudiogramIndicator;
        
        #line default
        #line hidden
        
        #line 386 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.StackPanel PresetStackPanel;
        
        #line default
        #line hidden
        
        #line 405 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton PresetAudiogramIndicator;
        
        #line default
        #line hidden
        
        #line 450 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Shapes.Rectangle presetImageRectangle;
        
        #line default
        #line hidden
        
        #line 458 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton PresetAudiogramDropDownArrow;
        
        #line default
        #line hidden
        
        #line 544 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Primitives.Popup PresetPopup;
        
        #line default
        #line hidden
        
        #line 568 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton displayArticulationIndexIndicator;
        
        #line default
        #line hidden
        
        #line 638 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
        internal System.Windows.Controls.ListBox _colorComboBox;
        
        #line default
        #line hidden
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.1.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ProFit.Application.CounselingTools;component/hearinglosssimulator/hearinglosssi" +
                    "mulatorview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.1.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.1.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.OutsideContainer = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.graphView = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.hlsGraph = ((ProFit.Application.FittingViews.Graphing.GraphControl)(target));
            return;
            case 4:
            this.Stop = ((System.Windows.Controls.Button)(target));
            
            #line 60 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            this.Stop.Click += new System.Windows.RoutedEventHandler(this.Stop_Click);
            
            #line default
            #line hidden
            return;
            case 5:
            this.cellPhoneSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 6:
            this.childSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 7:
            this.faucetSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 8:
            this.lawnmowerSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 9:
            this.manSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 10:
            this.taxiSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 11:
            this.treeSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 12:
            this.womanSoundIcon = ((SoundIconCheckBox)(target));
            return;
            case 13:
            this._drawingUserControl = ((DrawingUserControl)(target));
            return;
            case 14:
            this.PatientAudiogramIndicator = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 340 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            this.PatientAudiogramIndicator.Click += new System.Windows.RoutedEventHandler(this.PatientAudiogram_Click);
            
            #line default
            #line hidden
            return;
            case 15:
            this.NormalAudiogramIndicator = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 366 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            this.NormalAudiogramIndicator.Click += new System.Windows.RoutedEventHandler(this.NormalAudiogram_Click);
            
            #line default
            #line hidden
            return;
            case 16:
            this.PresetStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 17:
            this.PresetAudiogramIndicator = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 406 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            this.PresetAudiogramIndicator.Click += new System.Windows.RoutedEventHandler(this.PresetAudiogram_Click);
            
            #line default
            #line hidden
            return;
            case 18:
            this.presetImageRectangle = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 19:
            this.PresetAudiogramDropDownArrow = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 20:
            this.PresetPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 21:
            
            #line 466 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.DisplayCommonSounds_Click);
            
            #line default
            #line hidden
            return;
            case 22:
            
            #line 476 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.DisplaySpeechSounds_Click);
            
            #line default
            #line hidden
            return;
            case 23:
            
            #line 493 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.DisplaySpeechSpectrum_Click);
            
            #line default
            #line hidden
            return;
            case 24:
            this.displayArticulationIndexIndicator = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 571 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            this.displayArticulationIndexIndicator.Click += new System.Windows.RoutedEventHandler(this.DisplayArticulationIndexIndicator_Click);
            
            #line default
            #line hidden
            return;
            case 25:
            this._colorComboBox = ((System.Windows.Controls.ListBox)(target));
            
            #line 638 "..\..\..\..\..\ProFit.Application.CounselingTools\HearingLossSimulator\HearingLossSimulatorView.xaml"
            this._colorComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DrawingToolColor_SelectionChanged);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
