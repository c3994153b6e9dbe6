/*
 * Carries one device's name, serial number, presence flag and image for display, with each public
 * setter passing the new value and the property's name to the base class SetProperty.
 */
using System.Windows.Media;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class DeviceInfoViewModel : PropertyChangedViewModel
    {
        private string _DeviceName;
        private string _SerialNumber;
        /// <summary>
        /// The presence flag is set on its own, and nothing here ties it to DeviceName or
        /// SerialNumber being filled.
        /// </summary>
        private bool _HasDevice;
        private ImageSource _DeviceImage;

        public string DeviceName
        {
            get => _DeviceName;
            set => SetProperty(ref _DeviceName, value, nameof(DeviceName));
        }

        public string SerialNumber
        {
            get => _SerialNumber;
            set => SetProperty(ref _SerialNumber, value, nameof(SerialNumber));
        }

        public bool HasDevice
        {
            get => _HasDevice;
            set => SetProperty(ref _HasDevice, value, nameof(HasDevice));
        }

        public ImageSource DeviceImage
        {
            get => _DeviceImage;
            set => SetProperty(ref _DeviceImage, value, nameof(DeviceImage));
        }   
    }
}
