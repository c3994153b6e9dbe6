/*
 * Turns product image data into frozen WPF bitmaps. Each device-image method looks up an image set
 * id through ProductResources, fetches the bytes for one side through ProductImages, and decodes
 * them with GetImageFromBytes, which yields null when there are no bytes. Both lookup objects are
 * static and created on first use with NGDataUtils.RepositoryContainer, so all later calls share
 * them. Earpiece images come from the static AcousticOption lookups instead.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PRINOZO.App.Resources.Images;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Utils;

namespace ProFit.Resources.GlobalResources
{
    public class ProductImageUtils
    {
        private static ProductResources _res;
        private static ProductImages _img;

        public static BitmapImage GetUserControlDeviceImage(IHearingAidConfiguration hearingAidConfiguration, Side side)
        {
            if (_res == null)
            {
                _res = new ProductResources(NGDataUtils.RepositoryContainer, null);
            }

            // Picture type UserControl selects this variant. The configuration supplies both its
            // id and its hardware parameter set style.
            int productImageSetId = _res.GetProductImageSetId(hearingAidConfiguration.HearingAidConfigurationId, PictureType.UserControl, hearingAidConfiguration.HardwareParameterSetStyle);

            if (_img == null)
            {
                _img = new ProductImages(NGDataUtils.RepositoryContainer, null);
            }

            return GetImageFromBytes(_img.GetProductImageBytes(productImageSetId, side));
        }

        /// <summary>
        /// Gets the 'Acoustic Option' device image for the given product and side.  Optionally, can restrict the results to the indicated BTE connector.
        /// </summary>
        /// <param name="hearingAidConfiguration">Target hearing aid configuration</param>
        /// <param name="side">Target hearing aid side.</param>
        /// <param name="bteConnector">Target BTE Connector (optional)</param>
        public static ImageSource GetAcousticOptionDeviceImage(IHearingAidConfiguration hearingAidConfiguration, Side side, BteConnector bteConnector = null)
        {
            if (_res == null)
            {
                _res = new ProductResources(NGDataUtils.RepositoryContainer, null);
            }

            // Unlike the other two device methods, the id comes from a separate acoustic-option
            // lookup that takes the whole configuration, not a picture type.
            int productImageSetId = _res.GetAcousticOptionProductImageSetId(hearingAidConfiguration, bteConnector);

            if (_img == null)
            {
                _img = new ProductImages(NGDataUtils.RepositoryContainer, null);
            }

            return GetImageFromBytes(_img.GetProductImageBytes(productImageSetId, side));
        }

        public static ImageSource GetStandardDeviceImage(int hearingAidConfigurationId, Side side, string hardwareParameterSetStyle)
        {
            if (_res == null)
            {
                _res = new ProductResources(NGDataUtils.RepositoryContainer, null);
            }

            // Same steps as GetUserControlDeviceImage with picture type Standard, but the id and
            // style are passed directly rather than read from a configuration object.
            int productImageSetId = _res.GetProductImageSetId(hearingAidConfigurationId, PictureType.Standard, hardwareParameterSetStyle);

            if (_img == null)
            {
                _img = new ProductImages(NGDataUtils.RepositoryContainer, null);
            }

            return GetImageFromBytes(_img.GetProductImageBytes(productImageSetId, side));
        }

        /// <summary>
        /// Gets the earpiece image for the currently selected earpiece for the given product.  If the given product type is not PRO, null is returned.
        /// </summary>
        /// <param name="vha">IVirtualHearingAid object</param>
        /// <param name="earpiece">The earpiece, possibly null, to retrieve the image from.</param>
        /// <param name="earbud">The earbud, possibly null, to retrieve the image from.</param>
        /// <returns>Image for the given earpiece, null if the given image does not exist or product type is not PRO.</returns>
        public static ImageSource GetEarpieceImage(IVirtualHearingAid vha, Earpiece earpiece=null, Earbud earbud=null)
        {
            // Checked first, so a product that is not PRO returns null even when an earpiece or
            // earbud is given.
            if (vha.HearingAidConfiguration.ProductType != ProductType.PRO)
            {
                return null;
            }

            if (earbud == null && earpiece == null)
            {
                return null;
            }

            // When only an earbud is given, Earpiece.Earbud stands in for the earpiece, so (null,
            // bud) becomes (Earpiece.Earbud, bud) for the key lookup.
            earpiece = earpiece ?? Earpiece.Earbud;
            return GetImageFromBytes(AcousticOptionImages.GetEarpieceImageBytes(AcousticOptionResources.GetEarpieceImageKey(earpiece, earbud)));
        }

        private static BitmapImage GetImageFromBytes(byte[] imageData)
        {
            // Null or zero-length data yields null rather than an exception, and every public
            // method passes that null on to its caller.
            if ((imageData != null) && (imageData.Length > 0))
            {
                BitmapImage productPictureImage = new BitmapImage();

                using (MemoryStream mStream = new MemoryStream(imageData))
                {
                    mStream.Position = 0;
                    productPictureImage.BeginInit();
                    productPictureImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad decodes the whole image during EndInit, so the bitmap stays valid
                    // after the MemoryStream is disposed at the end of the using block.
                    productPictureImage.CacheOption = BitmapCacheOption.OnLoad;
                    productPictureImage.UriSource = null;
                    productPictureImage.StreamSource = mStream;
                    productPictureImage.EndInit();
                }

                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                productPictureImage.Freeze();

                return productPictureImage;
            }
            else
            {
                return null;
            }
        }

        private static ImageSource GetNullImage()
        {
            // Builds a pack URI to an image compiled into another application assembly; the result
            // is frozen like the decoded images.
            const string resUriFormat = "pack://application:,,,/ProFit.App;component/Images/{0}";

            string resUriString = string.Format(resUriFormat, "NoImage.png");

            BitmapImage gridIcon = new BitmapImage(new Uri(resUriString));

            gridIcon.Freeze();

            return gridIcon;
        }
    }
}
