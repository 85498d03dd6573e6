/*
 * Adds Play(Promotion) to ZalnoviaMediaPlayer. A cached image is decoded into the child RawImage
 * through one shared texture and playback-complete is raised at once; an uncached image is looped
 * from its URL; a video is played from its URL after the configured compatibility target is
 * applied. Any other asset type throws.
 */
#region C#

using ElteRex.ElteRex_Private;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElteRex
{
    public static class ZalnoviaMediaPlayerExtensions
    {
        static void RenderBytesIntoRawImage(this ZalnoviaMediaPlayer player, byte[] bytes)
        {
            if (bytes != null)
            {
                Debug.Log("<color=\"yellow\">[ZalnoviaMediaPlayer| Play]</color>   Manually rendering texture");
                    
				// Need to re-use textures
                if ( ElteRex_Private.Containers.sharedPlayerRenderTexture == null ) {
					// Starts as a 2x2 texture; LoadImage resizes it to the decoded image.
					ElteRex_Private.Containers.sharedPlayerRenderTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
				} 

				// Every player uses this one texture, so rendering another image also changes what
				// an earlier player shows.
				Texture2D loadImageToTexture = ElteRex_Private.Containers.sharedPlayerRenderTexture; 

				ImageConversion.LoadImage(loadImageToTexture, bytes);
                player.GetComponentInChildren<RawImage>().texture = loadImageToTexture;
                IMediaPlayer iMediaPlayer = player.GetComponentInChildren<IMediaPlayer>();
                // An image has nothing to play, so completion is raised right after the texture is
                // set.
                if (iMediaPlayer.OnPlaybackComplete != null)
                {
                    iMediaPlayer.OnPlaybackComplete();
                }
            }
        }

        public static void Play(this ZalnoviaMediaPlayer player, Promotion promotion)
        {
            PromotionAssetType promoAssetType = promotion.ComputeAssetType();
            if (promoAssetType == PromotionAssetType.Image)
            {
                byte[] imageBytes = promotion.GetAssetBytes();
                if ( imageBytes != null ) {
                    RenderBytesIntoRawImage(player, imageBytes);
                }
                else {
                    Debug.Log("<color=\"yellow\">[ZalnoviaMediaPlayer| Play]</color>   Playing image");
                    // Uncached images go through the media player with looping on and audio not
                    // muted.
                    player.Play(promotion.assetUrl, true, false);
                }
            }
            else if (promoAssetType == PromotionAssetType.Video)
            {
                Debug.Log("<color=\"yellow\">[ZalnoviaMediaPlayer| Play]</color>   Playing video");
                player.GetComponentInChildren<UniversalMediaPlayer>().SetCompatibilityTarget(ElteRex_Private.Containers.videoCompatibilityTarget);
                player.Play(promotion.assetUrl, false, false);
            }
            else
            {
                throw new Exception();
            }
        }
    }
}

#endregion
