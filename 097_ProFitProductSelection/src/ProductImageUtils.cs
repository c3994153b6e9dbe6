/*
 * Loads product, acoustic option and earpiece pictures as frozen WPF bitmaps and keeps them in a
 * static cache. Each public getter works out an image set ID or key, then passes GetBitmapImage a
 * delegate that fetches the bytes, along with the values that identify the image. The delegate
 * runs only on a cache miss. The resource and image repositories are created on first use from
 * NGDataUtils.RepositoryContainer and kept in static fields.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PRINOZO.App.Resources.Images;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Utils;

namespace ProFit.ProductSelection
{
	public class ProductImageUtils
	{
		private static ProductResources _res;
		private static ProductImages _img;
		/// <summary>
		/// Keyed by the image type and identifiers, compared element by element.
		/// </summary>
		private static readonly ConcurrentDictionary<object[], BitmapImage> _imageCache = new ConcurrentDictionary<object[], BitmapImage>(new CacheKeyComparer());

		/// <summary>
		/// Arrays are compared element by element, so a newly built key array finds an entry added
		/// earlier; arrays of different length never match.
		/// </summary>
		private sealed class CacheKeyComparer : IEqualityComparer<object[]>
		{
			public bool Equals(object[] x, object[] y) => StructuralComparisons.StructuralEqualityComparer.Equals(x, y);
			public int GetHashCode(object[] obj) => StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj);
		}

		/// <summary>
		/// Only the bitmaps are removed; the static repository objects stay.
		/// </summary>
		public static void ClearImageCache()
		{
			_imageCache.Clear();
		}

		public static BitmapImage GetUserControlDeviceImage(IHearingAidConfiguration hearingAidConfiguration, Side side)
		{
			if(_res == null)
			{
				_res = new ProductResources(NGDataUtils.RepositoryContainer);
			}
			int imageSetId = _res.GetProductImageSetId(hearingAidConfiguration.HearingAidConfigurationId, PictureType.UserControlPicture, hearingAidConfiguration.HardwareParameterSetStyle);

			if(_img == null)
			{
				_img = new ProductImages(NGDataUtils.RepositoryContainer);
			}

			return GetBitmapImage(() => { return _img.GetProductImageBytes(imageSetId, side); }, "ProductImages", imageSetId, side);
		}

		public static ImageSource GetAcousticOptionDeviceImage(IHearingAidConfiguration hearingAidConfiguration, Side side, BteConnector bteConnector = null)
		{
			if(_res == null)
			{
				_res = new ProductResources(NGDataUtils.RepositoryContainer);
			}
			int imageSetId = _res.GetAcousticOptionProductImageSetId(hearingAidConfiguration, bteConnector);

			if(_img == null)
			{
				_img = new ProductImages(NGDataUtils.RepositoryContainer);
			}

			// The connector makes this key one element longer than the other product image keys,
			// so it never shares their entries, even when the connector is null.
			return GetBitmapImage(() => { return _img.GetProductImageBytes(imageSetId, side); }, "ProductImages", imageSetId, side, bteConnector);
		}

		public static ImageSource GetStandardDeviceImage(int hearingAidConfigurationId, Side side, string hardwareParameterSetStyle)
		{
			if(_res == null)
			{
				_res = new ProductResources(NGDataUtils.RepositoryContainer);
			}
			int imageSetId = _res.GetProductImageSetId(hearingAidConfigurationId, PictureType.ProductPicture, hardwareParameterSetStyle);

			if(_img == null)
			{
				_img = new ProductImages(NGDataUtils.RepositoryContainer);
			}

			// The key has the same shape as in GetUserControlDeviceImage, so calls with equal
			// image set IDs and sides share one cached bitmap.
			return GetBitmapImage(() => { return _img.GetProductImageBytes(imageSetId, side); }, "ProductImages", imageSetId, side);
		}

		public static ImageSource GetEarpieceImage(IVirtualHearingAid vha, Earpiece earpiece = null, Earbud earbud = null)
		{
			if(vha.HearingAidConfiguration.ProductType != ProductType.Bte)
			{
				return null;
			}
			if(earbud == null && earpiece == null)
			{
				return null;
			}

			// If an earbud is given but no earpiece, the key is looked up with Earpiece.Earbud.
			string imageKey = AcousticOptionResources.GetEarpieceImageKey(earpiece ?? Earpiece.Earbud, earbud);
			return GetBitmapImage(() => { return AcousticOptionImages.GetEarpieceImageBytes(imageKey); }, "Earpiece", imageKey);
		}

		private static BitmapImage GetBitmapImage(Func<byte[]> getImageBytes, string imageType, params object[] identifiers)
		{
			// For example, imageType "ProductImages" with ID 42 and Side.Left gives the key
			// {"ProductImages", 42, Left}.
			object[] cacheKey = new object[identifiers.Length + 1];
			cacheKey[0] = imageType;
			identifiers.CopyTo(cacheKey, 1);

			// Attempt to get cached image first, to save database lookups
			if(_imageCache.TryGetValue(cacheKey, out BitmapImage bitmapImage))
			{
				return bitmapImage;
			}

			// If not cached, attempt to retrieve it from database level
			BitmapImage newImage = GetImageFromBytes(getImageBytes());

			// If the image was found, add it to the cache
			if(newImage != null)
			{
				// Two callers that miss at the same time may both load the bytes, and the later
				// write wins. Missing images are never stored, so they are fetched again on every
				// call.
				_imageCache[cacheKey] = newImage;
			}

			return newImage;
		}

		private static BitmapImage GetImageFromBytes(byte[] imageData)
		{
			if(imageData == null || imageData.Length == 0)
			{
				return null;
			}

			var bi = new BitmapImage();
			using(var ms = new MemoryStream(imageData))
			{
				ms.Position = 0;

				bi.BeginInit();
				bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				// OnLoad reads all pixels during EndInit, so the stream can be disposed when the
				// using block ends; Freeze then makes the bitmap immutable and usable from any
				// thread, as the shared cache requires.
				bi.CacheOption = BitmapCacheOption.OnLoad;
				bi.UriSource = null;
				bi.StreamSource = ms;
				bi.EndInit();
			}
			bi.Freeze();

			return bi;
		}
	}
}
