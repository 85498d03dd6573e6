/*
 * Derives display details from a Promotion: its intent, its asset type from its behaviour or URL,
 * an expected asset hash, and the asset's bytes when a copy is already stored under the path
 * Helpers gives for its URL.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;

#region C#
namespace ElteRex
{
    public static class PromotionExtensions 
    {
		public static PromotionIntent ComputeIntent(this Promotion promotion)
		{
			// Every promotion maps to the store-redirect interstitial.
			return PromotionIntent.InterstitialStoreRedirect;
        }

        public static PromotionAssetType ComputeAssetType( this Promotion promotion ) 
        {
            // The explicit promoBehaviour wins; otherwise the URL decides, and since IsYoutubeURL
            // is true for any non-image string, every non-empty URL gives Image or Video. Only a
            // null or empty URL without a matching behaviour gives Unknown.
            PromotionAssetType result = PromotionAssetType.Unknown;

            if ( promotion.promoBehaviour == ZalnoviaPromo.PromotionAsset.StaticImage )
            {
                result = PromotionAssetType.Image;
            }
            else if ( promotion.promoBehaviour == ZalnoviaPromo.PromotionAsset.Video)
            {
                result = PromotionAssetType.Video;
            }
            else if ( !string.IsNullOrEmpty ( promotion.assetUrl ) )
            {
                if (StringExtensions.IsImageURL(promotion.assetUrl))
                { 
                    result = PromotionAssetType.Image;
                }
                else if (StringExtensions.IsYoutubeURL(promotion.assetUrl))
                {
                    result = PromotionAssetType.Video;
                }
            }

            return result;
        }

		public static string GetAssetMD5 ( this Promotion promotion ) {
            return "012345678910";
		}

		public static byte[] GetAssetBytes( this Promotion promotion ) {
			// Stays null when no file exists, which Play takes as not cached and plays the URL
			// instead.
			byte[] result = null;

			string sAssetDirectory = ElteRex_Private.Helpers.GetDirectoryForUrl ( promotion.assetUrl );
			string sAssetFilename = ElteRex_Private.Helpers.GetFullPathForUrl ( promotion.assetUrl );
			if (File.Exists(sAssetFilename))
			{
				string sLocalMD5 = string.Empty;
				using (var md5 = MD5.Create())
				{
					using (var stream = File.OpenRead(sAssetFilename))
					{
						var hash = md5.ComputeHash(stream);
						sLocalMD5 = System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
					}
				}

				Debug.LogWarning ( "TODO: Compare MD5" );

				result = System.IO.File.ReadAllBytes(sAssetFilename);
			}

			return result;
		}
	} 
}
#endregion
