using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;

using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Framework.Configuration;

using ProFitStringEnums;

using QRCoder;

using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.PhoneCompatibility
{
    /// <summary>
    /// MVVM View Model for the Device GUide Phone Compatibility section.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PhoneCompatibilitySectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// Backing property for the <see cref="PhoneCompatibilityURL"/> property.
        /// </summary>
        private string _phoneCompatibilityURL;

        /// <summary>
        /// Backing field for the <see cref="PhoneCompatibilityBitmap"/> property.
        /// </summary>
        private Bitmap _phoneCompatibilityBitmap;

        /// <summary>
        /// Backing Field for the <see cref="PhoneCompatibilityQRCodeSource"/> property.
        /// </summary>
        private System.Windows.Media.ImageSource _phoneCompatibilityQRCodeSource;

        /// <summary>
        /// MEF constructor
        /// </summary>
        [ImportingConstructor]
        public PhoneCompatibilitySectionViewModel(IFittingViewModelContext context,
            ConfigurationPanelViewModel configurationPanelViewModel,
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel,
            LEAudioAccessoriesViewModel leAudioAccessoriesViewModel,
            FittingViews.Indicators.IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
            // The suffix is appended after the redirect parameters, so the link carries every
            // query value GetRedirectUrl adds plus ThisDevice=true.
            PhoneCompatibilityURL = GetRedirectUrl("ProFitSmartphoneCompatibility.aspx") + "&ThisDevice=true";
        }

        /// <summary>
        /// The section shows when at least one supported-side instrument has the phone-call
        /// contextual UI enabled; a missing feature or setting counts as disabled.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return Instruments.ViewFrom(SupportedSide).Any(fi => fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsPhoneCallContextualUIEnabled?.Position ?? false);
            }
        }

        /// <summary>
        /// Phone compatibility URL
        /// </summary>
        public string PhoneCompatibilityURL
        {
            get
            {
                return _phoneCompatibilityURL;
            }

            set
            {
                // Regeneration runs only when the URL actually changes, so setting the same value
                // again keeps the existing bitmap.
                if (SetProperty(ref _phoneCompatibilityURL, value))
                {
                    // The QR data is built before the empty check, so an empty or null value still
                    // passes through CreateQrCode before the bitmap is cleared.
                    var qrGenerator = new QRCodeGenerator();
                    var qrCodeData = qrGenerator.CreateQrCode(value, QRCodeGenerator.ECCLevel.Default);
                    var qrCode = new QRCode(qrCodeData);
                    // The previous bitmap is captured here so it can be disposed once the
                    // replacement is in place.
                    var oldImage = PhoneCompatibilityBitmap;
                    if (string.IsNullOrEmpty(value))
                    {
                        PhoneCompatibilityBitmap = null;
                    }
                    else
                    {
                        // Each QR module is drawn 20 pixels wide, black on white, with the quiet
                        // zone; for example a 25-module code without its border is 500 pixels
                        // across.
                        PhoneCompatibilityBitmap = qrCode.GetGraphic(20, System.Drawing.Color.Black,
                              System.Drawing.Color.White,
                              true);
                    }
                    // This disposes the bitmap that was current before this change, after the new
                    // one has been assigned.
                    oldImage?.Dispose();
                }
            }
        }


        /// <summary>
        /// QR code for the phone compatibility URL
        /// </summary>
        /// Suppressing sonar warning 3218 which suggests to rename the field "_phoneCompatibilityBitmap"
        /// because it has the same name as property "PhoneCompatibilityBitmap"
        [SuppressMessage("Style", "S3218:Inner class members should not shadow outer class \"static\" or type members", Justification = "Suppressing this since there is no additional impact to rename the field")]
        public Bitmap PhoneCompatibilityBitmap
        {
            get
            {
                return _phoneCompatibilityBitmap;
            }

            set
            {
                // The old bitmap is read before SetProperty replaces the field; it is disposed
                // below even when the value did not change.
                var oldImage = _phoneCompatibilityBitmap;
                if (SetProperty(ref _phoneCompatibilityBitmap, value))
                {
                    if (value == null)
                    {
                        PhoneCompatibilityQRCodeSource = null;
                    }
                    else
                    {
                        // The WPF source is a separate copy scaled to 200 by 200, so the GDI+
                        // bitmap can be disposed later without affecting what is displayed.
                        var hBitmap = value.GetHbitmap();
                        try
                        {
                            PhoneCompatibilityQRCodeSource = Imaging.CreateBitmapSourceFromHBitmap(
                                hBitmap,
                                IntPtr.Zero,
                                System.Windows.Int32Rect.Empty,
                                BitmapSizeOptions.FromWidthAndHeight(200, 200));
                        }
                        finally
                        {
                            DeleteObject(hBitmap);
                        }
                    }
                }
                oldImage?.Dispose();
            }
        }

        /// <summary>
        /// This is the image the view binds to; it follows PhoneCompatibilityBitmap and becomes
        /// null when the bitmap is cleared.
        /// </summary>
        public System.Windows.Media.ImageSource PhoneCompatibilityQRCodeSource
        {
            get
            {
                return _phoneCompatibilityQRCodeSource;
            }

            set
            {
                SetProperty(ref _phoneCompatibilityQRCodeSource, value);
            }
        }

        /// <summary>
        /// Deletes a GDI object handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Returns a fully qualified url to a relative target url with the Zenrovio Hearing GUID appended
        /// </summary>
        /// <param name="relativeUrl">The url relative to the starting point</param>
        /// <returns>The fully qualified url to the relative target url with the Zenrovio Hearing GUID appended</returns>
        private string GetRedirectUrl(string relativeUrl)
        {
            // The product display version is passed along with the relative page so the redirect
            // is built for this application version.
            return AppConfigSettings.GetInspireRedirectUrlWithParameters(relativeUrl, VersionNumberProvider.Instance.ProFitDisplayVersion);
        }
    }
}
