/*
 * Implements IDeviceGuideMainPageViewModel with fixed sample values. The constructor builds left
 * and right DeviceInfoViewModel instances with the same device name and the same placeholder image
 * loaded from this assembly's resources, adds two level sections (volume and tinnitus), turns on
 * SupportsTruLink and assigns an NGMemoryTableViewModelDesignerInstance as the memory table.
 * Writable properties keep their value in private fields, most of them through the base class's
 * SetProperty. Read-only members return constants or build a new object on each read. No member
 * reads another member's state, so properties can be set in any order after construction.
 */
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Enums;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class DesignTimeDeviceGuideMainPageViewModel : PropertyChangedViewModel, IDeviceGuideMainPageViewModel
    {        
        /// <summary>
        /// Backing fields for the two device panels start null; the constructor assigns them
        /// through the properties, so SetProperty runs for each.
        /// </summary>
        private DeviceInfoViewModel _LeftDevice;
       
        private DeviceInfoViewModel _RightDevice;       
      
        private ObservableCollection<DeviceGuideSubSectionViewModel> _LevelSections;

        private bool _supportsTruLink;        

        private bool _supportsMyZenrovio;

        private GenericTableViewModel _genericVm;
        private bool _SplitIndicators;

        /// <summary>
        /// These page fields are never assigned in this class, so the four section page properties
        /// read null unless a caller sets them.
        /// </summary>
        private DeviceGuidePage programSectionPage;
        private DeviceGuidePage lowBatterySectionPage;
        private DeviceGuidePage myZenrovioSectionPage;
        private DeviceGuidePage managePhoneCallsSectionPage;

        public DesignTimeDeviceGuideMainPageViewModel()
        {
            LeftDevice = new DeviceInfoViewModel
            {
                HasDevice = true,
                DeviceName = "Z Series i110 Micro RIC 312"
            };
            // Only the file name varies. It is appended to a pack URI into this assembly's
            // Reports/DeviceGuide/Images folder, and both devices reuse it, so left and right show
            // the same image.
            String imageDir = @"NoImage.png";
            LeftDevice.DeviceImage = new BitmapImage(new Uri(@"pack://application:,,,/ProFit.Application.FittingViews;component/Reports/DeviceGuide/Images/" + imageDir, UriKind.Absolute));

            RightDevice = new DeviceInfoViewModel
            {
                HasDevice = true,
                DeviceName = "Z Series i110 Micro RIC 312"
            };            
            RightDevice.DeviceImage = new BitmapImage(new Uri(@"pack://application:,,,/ProFit.Application.FittingViews;component/Reports/DeviceGuide/Images/" + imageDir, UriKind.Absolute));
            
            // LevelSections is assigned before any items are added, so the getter returns the new
            // collection and the two Add calls go into it.
            LevelSections = new ObservableCollection<DeviceGuideSubSectionViewModel>();

            // Each sample section sets its type, header and text; TextToBold holds the word
            // "left", which also occurs in that Text.
            LevelSections.Add(new DeviceGuideSubSectionViewModel() { Section = LevelSectionType.Volume, Header = "Volume", Text = "Press and release the button on the left device to change the instrument volume", TextToBold = new List<String>(new string[] { "left" }) });
            LevelSections.Add(new DeviceGuideSubSectionViewModel() { Section = LevelSectionType.Tinnitus, Header = "Tinnitus", Text = "Press and hold the button on the left device to cycle through the levels of the tinnitus sound", TextToBold = new List<String>(new string[] { "left" }) });
            // SupportsMyZenrovio is left at its default of false while SupportsTruLink is turned
            // on.
            SupportsTruLink = true;
            MemoryTableViewModel = new NGMemoryTableViewModelDesignerInstance();
        }

        public DeviceInfoViewModel LeftDevice
        {
            get
            {
                return _LeftDevice;
            }
            set
            {
                SetProperty(ref _LeftDevice, value);
            }
        }

        public DeviceInfoViewModel RightDevice
        {
            get
            {
                return _RightDevice;
            }
            set
            {
                SetProperty(ref _RightDevice, value);
            }
        }

        public ObservableCollection<DeviceGuideSubSectionViewModel> LevelSections
        {
            get
            {
                return _LevelSections;
            }
            set
            {
                SetProperty(ref _LevelSections, value);
            }
        }

        public bool SupportsTruLink
        {
            get
            {
                return _supportsTruLink;
            }
            set
            {
                _supportsTruLink = value;
            }
        }

        public bool SupportsMyZenrovio
        {
            get
            {
                return _supportsMyZenrovio;
            }
            set
            {
                SetProperty(ref _supportsMyZenrovio, value);
            }
        }
        public string TruLinkText
        {
            get
            {
                return "For instructions on how to adjust your devices using the TruLink mobile phone application, please see your Halo operations manual.";
            }
        }
        /// <summary>
        /// HasSleepMode, IsCrosFitting, HasProgramsAndCanChangeThem and CanShowIndicators all
        /// return constant true, so anything bound to them always sees the enabled case.
        /// </summary>
        public bool HasSleepMode
        {
            get
            {
                return true;
            }
        }
        public bool IsCrosFitting
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a new DualStyleTextBlockViewModel on every read, with an empty list as its second
        /// argument, so no two reads return the same instance.
        /// </summary>
        public DualStyleTextBlockViewModel ProgramText
        {
            get
            {
                return new DualStyleTextBlockViewModel(@"Press and release the button on the right device to change the memory. ", new List<string>());
            }
        }

        public GenericTableViewModel MemoryTableViewModel
        {
            get
            {
                return _genericVm;
            }
            set
            {
                SetProperty(ref _genericVm, value);
            }
        }

        public bool HasProgramsAndCanChangeThem { get { return true; } }

        public bool CanShowIndicators { get { return true; } }

        /// <summary>
        /// Starts false and, like most writable properties here, is stored through SetProperty.
        /// </summary>
        public bool SplitIndicators
        {
            get { return _SplitIndicators; }
            set { SetProperty(ref _SplitIndicators, value); }
        }

        /// <summary>
        /// Fixed sample token; RemoteProgrammingTokenAvailable below is an auto-property that
        /// starts false and is not set by the constructor.
        /// </summary>
        public string RemoteProgrammingToken
        {
            get
            {
                return "XYZ12";
            }
        }

        public bool RemoteProgrammingTokenAvailable
        {
            get;
            set;
        }

        public DeviceGuidePage ProgramSectionPage
        {
            get { return programSectionPage; }
            set { SetProperty(ref programSectionPage, value); }
        }

        public DeviceGuidePage LowBatterySectionPage
        {
            get { return lowBatterySectionPage; }
            set { SetProperty(ref lowBatterySectionPage, value); }
        }

        public DeviceGuidePage MyZenrovioSectionPage
        {
            get { return myZenrovioSectionPage; }
            set { SetProperty(ref myZenrovioSectionPage, value); }
        }
        public DeviceGuidePage ManagePhoneCallsSectionPage
        {
            get { return managePhoneCallsSectionPage; }
            set { SetProperty(ref managePhoneCallsSectionPage, value); }
        }

        /// <summary>
        /// Returns the MyZenrovio header text even though the property name refers to TruLink.
        /// </summary>
        public string TruLinkHeaderText
        {
            get
            {
                return "MyZenrovio";
            }
        }
    }
}
