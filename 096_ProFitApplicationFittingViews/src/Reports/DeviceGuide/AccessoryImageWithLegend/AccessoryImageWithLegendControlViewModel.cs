/*
 * Holds the bindable state for showing an accessory picture with a title and a list of legend
 * lines. Setting ImageType is the only way to change UriSource: the enum is mapped to an image
 * file name, and that name is appended to a fixed pack URI path in the images folder of the
 * application's resource assembly. Change notifications come from the base class's SetProperty.
 * The designer subclass fills in sample values so the view shows content at design time.
 */
using System;
using System.Collections.Generic;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend
{
    public class AccessoryImageWithLegendControlViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Undefined has no case in GetFileNameFromImageType. Because it is also the starting
        /// value, UriSource stays null until a different type is assigned.
        /// </summary>
        private AccessoryImageType _imageType = AccessoryImageType.Undefined;
        private string _uriSource;
        private IEnumerable<string> _legendItems;
        private string _title;

        public AccessoryImageType ImageType
        {
            get { return _imageType; }
            set
            {
                // SetProperty reports whether the value changed. Assigning the current type again
                // returns here and leaves UriSource untouched.
                if (!SetProperty(ref _imageType, value))
                {
                    return;
                }

                RefreshUriSource();
            }
        }

        /// <summary>
        /// Any exception raised while building the URI is caught and discarded, so UriSource keeps
        /// its previous value in that case.
        /// </summary>
        private void RefreshUriSource()
        {
            try
            {
                UriSource = GetUriSourceFromImageType(ImageType);
            }
            catch (Exception)
            {
            }
        }

        public string UriSource
        {
            get { return _uriSource; }
            // The setter is private, so UriSource can only follow ImageType through
            // RefreshUriSource.
            private set { SetProperty(ref _uriSource, value); }
        }

        public IEnumerable<string> LegendItems
        {
            get { return _legendItems; }
            set { SetProperty(ref _legendItems, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// The file name is appended to a fixed path. For example, ParisTvs gives
        /// ".../component/Reports/DeviceGuide/Images/Paris-TV-DeviceGuide.jpg". A type with no
        /// mapping yields a URI that ends at "Images/".
        /// </summary>
        private static string GetUriSourceFromImageType(AccessoryImageType type)
        {
            var fileNameFromEnum = GetFileNameFromImageType(type);
            var packUri = $"pack://application:,,,/" +
                           $"ProFit.App;" +
                           $"component/Reports/DeviceGuide/Images/" +
                           $"{fileNameFromEnum}";
            
            return packUri;
        }

        private static string GetFileNameFromImageType(AccessoryImageType type)
        {
            switch (type)
            {
                case AccessoryImageType.ParisMfa:
                    return "Paris-MFA-DeviceGuide.jpg";

                case AccessoryImageType.ParisTvs:
                    return "Paris-TV-DeviceGuide.jpg";

                case AccessoryImageType.AftonTvs:
                    return "TVStreamerDeviceGuide.png";

                case AccessoryImageType.MiniRemoteMic:
                    return "MiniMic-DeviceGuide.jpg";

                case AccessoryImageType.LEAudioRemoteMic:
                    return "RemoteMicDeviceGuide.png";

                case AccessoryImageType.NuanceTableMic:
                    return "NuanceTableMic.jpg";

                case AccessoryImageType.LEAudioTableMic:
                    return "BlaineTableMicDeviceGuide.png";

                case AccessoryImageType.StarLink2:
                    return "RemoteControlDeviceGuide.png";

                // Covers Undefined and any enum value without a case; the empty name leaves the
                // URI pointing at the folder itself.
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Design-time data: StarLink2 selects the remote control image through the normal ImageType
    /// setter, so UriSource is filled as it would be at run time.
    /// </summary>
    public class AccessoryImageWithLegendControlViewModelDesignerInstance : AccessoryImageWithLegendControlViewModel
    {
        public AccessoryImageWithLegendControlViewModelDesignerInstance()
        {
            ImageType = AccessoryImageType.StarLink2;

            LegendItems = new List<string> { "ON/OFF Slider", "Microphones", "Puppies", "Unicorns", "Leprechauns", "Evil Leprechauns" };
            Title = "SurfLink Remote Microphone";
        }
    }
}
