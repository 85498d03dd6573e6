/*
 * Forwards playback calls, properties and event handlers to a UniversalMediaPlayerImpl that it
 * adds to its own GameObject in Awake, and raises OnPlaybackRegionClicked when its area is
 * clicked. Because the inner player is created in Awake, using any forwarding member before then
 * throws a NullReferenceException.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class ZalnoviaMediaPlayer : MonoBehaviour, IPointerClickHandler
{
    IMediaPlayer mediaPlayer = null;

    public bool IsPlaying
    {
        get
        {
            return mediaPlayer.IsPlaying;
        }
    }
    public long LengthInSeconds
    {
        get
        {
            return mediaPlayer.LengthInSeconds;
        }
    }
    /// <summary>
    /// Setter only; assigning replaces the inner player's completion callback.
    /// </summary>
    public Action OnPlaybackComplete
    {
        set
        {
            mediaPlayer.OnPlaybackComplete = value;
        }
    }
    public Action OnPlaybackStopped
    {
        set
        {
            mediaPlayer.OnPlaybackStopped = value;
        }
    }
    public Action OnPlaybackPaused
    {
        set
        {
            mediaPlayer.OnPlaybackPaused = value;
        }
    }

    [SerializeField]
    GameObject renderTarget;
    [SerializeField]
    Texture2D bufferImage;

    /// <summary>
    /// May stay null; a click then does nothing.
    /// </summary>
    public Action OnPlaybackRegionClicked;

    private void Awake()
    {
        mediaPlayer = gameObject.AddComponent<UniversalMediaPlayerImpl>();
    }

    /// <summary>
    /// Does nothing without a renderTarget; otherwise puts bufferImage on the target's RawImage if
    /// it has one, then hands the target to the inner player and starts playback.
    /// </summary>
    public void Play(string path, bool loop = false, bool muteAudio = false)
    {
        if (renderTarget != null)
        {
            RawImage rawImage = renderTarget.GetComponent<RawImage>();
            if (rawImage != null)
            {
                rawImage.texture = bufferImage;
            }
            mediaPlayer.RenderTarget = renderTarget;
            mediaPlayer.Play(path, loop, muteAudio);
        }
    }

    public void Resume()
    {
        mediaPlayer.Resume();   
    }

    public void Stop()
    {
        mediaPlayer.Stop();
    }
    public void Pause()
    {
        mediaPlayer.Pause();
    }

    public void SetVolume(float value_01)
    {
        mediaPlayer.SetVolume(value_01);
    }
    
    public void AddTimeChangedEventHandler(UnityAction<long> handler)
    {
        mediaPlayer.AddTimeChangedEventHandler(handler);
    }
    public void RemoveTimeChangedEventHandler(UnityAction<long> handler)
    {
        mediaPlayer.RemoveTimeChangedEventHandler(handler);
    }

    public void AddErrorEventHandler(UnityAction handler)
    {
        mediaPlayer.AddErrorEventHandler(handler);
    }
    public void RemoveErrorEventHandler(UnityAction handler)
    {
        mediaPlayer.RemoveErrorEventHandler(handler);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Called by the EventSystem for clicks on this object; without a handler the click is
        // ignored.
        if ( OnPlaybackRegionClicked != null ) {
            OnPlaybackRegionClicked();
        }
    }
}
