using UnityEngine;

[System.Serializable]
public class TruckAudioCurve
{
    /// <summary>
    /// Normalized audio curve.
    /// </summary>
    [SerializeField]
    AnimationCurve m_volume;

    /// <summary>
    /// Normalized pitch curve.
    /// </summary>
    [SerializeField]
    AnimationCurve m_pitch;

    /// <summary>
    /// The time the crossfade takes in seconds.
    /// </summary>
    [SerializeField]
    float m_crossfadeTime;

    /// <summary>
    /// The name of the audio event to play.
    /// </summary>
    [SerializeField]
    string m_audioEvent;

    /// <summary>
    /// If this curve is looped.
    /// </summary>
    [SerializeField]
    bool m_loop;

    /// <summary>
    /// Length of the curves in seconds.
    /// </summary>
    [SerializeField]
    float m_length = 1;

    /// <summary>
    /// Scale of the curves.
    /// </summary>
    [SerializeField]
    float m_scale = 1;

    ///////////////////////////////////////////////////////////////////////////
    // PROPERTIES /////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    public AnimationCurve Volume
    { get { return m_volume; } set { m_volume = value; } }

    public AnimationCurve Pitch
    { get { return m_pitch; } set { m_pitch = value; } }

    public float Length
    { get { return m_length; } set { m_length = value; } }

    public float Scale
    { get { return m_scale; } set { m_scale = value; } }

    public float CrossFadeTime
    { get { return m_crossfadeTime; } set { m_crossfadeTime = value; } }

    public string AudioEvent
    { get { return m_audioEvent; } set { m_audioEvent = value; } }

    public bool Loop
    { get { return m_loop; } set { m_loop = value; } }

    public float TotalCurveLength
    {
        get {
            // Throws if either curve has no keys, so both curves need at least one key. The result
            // is in seconds, scaled by m_length. For example, last keys at 0.8 and 1.0 with length
            // 2 give 2.0.
            float volumeTime = m_volume.keys[m_volume.keys.Length - 1].time;
            float pitchTime = m_pitch.keys[m_pitch.keys.Length - 1].time;
            return Mathf.Max(volumeTime, pitchTime) * m_length;
        }
    }

    public float GetVolume(float time)
    {
        // Maps seconds onto the curve's normalized time axis. For example, length 2 and time 1
        // evaluate the curve at 0.5. Length must be non-zero.
        float normalizedTime = time / m_length;
        return m_volume.Evaluate(normalizedTime) * m_scale;
    }

    public float GetPitch(float time)
    {
        float normalizedTime = time / m_length;
        return m_pitch.Evaluate(normalizedTime) * m_scale;
    }
}

/// <summary>
/// Plays an <see cref="TruckAudioCurve"/>.
/// </summary>
public class TruckAudioCurvePlayer
{
    CurveState m_main;
    CurveState m_crossFade;

    float m_volume;
    float m_pitch;

    float m_crossFadeRatio = 1;
    float m_crossFadeSpeed = 1;

    ///////////////////////////////////////////////////////////////////////////
    // CONSTRUCTOR ////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    public TruckAudioCurvePlayer()
    {
        // Gives the player a non-null main state with empty curves from the start, so CrossFade
        // and the PlayFrom methods have something to fade or match from.
        TruckAudioCurve dummyCurve = new TruckAudioCurve();
        dummyCurve.Volume = new AnimationCurve();
        dummyCurve.Pitch = new AnimationCurve();
        m_main = new CurveState(dummyCurve);
    }

    ///////////////////////////////////////////////////////////////////////////
    // PROPERTIES /////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// The audio volume (0.0 - 1.0). Takes into account crossfading.
    /// </summary>
    public float Volume
    { get { return m_volume; } }

    /// <summary>
    /// The audio pitch (0.0 - 1.0). Takes into account crossfading.
    /// </summary>
    public float Pitch
    { get { return m_pitch; } }

    /// <summary>
    /// The cross fade ratio (0.0 - 1.0).
    /// </summary>
    public float CrossFadeRatio
    {
        // Reports 0 whenever no fade is active, even though m_crossFadeRatio is left at its last
        // value.
        get {
            if (m_crossFade == null)
                return 0;

            return m_crossFadeRatio;
        }
    }

    /// <summary>
    /// If the current animation curve playback has finished. Takes into account crossfading.
    /// 
    /// This parameter is meant to be used when triggering other sounds to avoud one finishing 
    /// while the other one is playing.
    /// </summary>
    public bool IsFinished
    {
        // A stopped player (null main) counts as finished.
        get { return m_main == null || m_main.IsFinished; }
    }

    /// <summary>
    /// Curve time of the main playing curve (0.0 - TotalCurveLength)
    /// </summary>
    public float CurveTime
    { get { return m_main == null ? 0 : m_main.CurveTime; } }

    public TruckAudioCurve MainCurve
    { 
        get { return m_main == null ? null : m_main.Curve; }
    }

    ///////////////////////////////////////////////////////////////////////////
    // PLAY ///////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Plays the curve from the beginning.
    /// </summary>
    /// <param name="curve">The audio curve to play. If this is null it will stop the current playback.</param>
    public void Play(TruckAudioCurve curve)
    {
        if (curve == null)
        {
            // Any active fade state is kept. Update still returns zeros while main is null.
            m_main = null;
            return;
        }

        m_main = new CurveState(curve);
        // Starting fresh drops any fade in progress.
        m_crossFade = null;
    }

    /// <summary>
    /// Cross fades two <see cref="TruckAudioCurve"/>.
    /// </summary>
    /// <param name="curve">The audio curve to play.</param>
    /// <param name="crossFadeTime">The speed the cross fade will take in seconds.</param>
    public void CrossFade(TruckAudioCurve curve, float crossFadeTime)
    {
        if (m_main == null)
        {
            Play(curve);
            return;
        }

        // The old main state keeps its own CurveTime and carries on as the fading-out side.
        m_crossFade = m_main;
        m_crossFadeRatio = 0;
        // For example, 0.5 s gives speed 2, so the ratio reaches 1 after half a second. A time of
        // 0 gives infinity, and the fade ends on the first Update.
        m_crossFadeSpeed = 1f / crossFadeTime;
        m_main = new CurveState(curve);
    }

    /// <summary>
    /// Cross fades two <see cref="TruckAudioCurve"/>, but uses the crossfade time of the new curve.
    /// </summary>
    /// <param name="curve">The audio curve to play.</param>
    public void CrossFade(TruckAudioCurve curve)
    {
        if (m_main == null)
        {
            Play(curve);
            return;
        }

        m_crossFade = m_main;
        m_crossFadeRatio = 0;
        // Same as the timed overload, but the duration comes from the incoming curve.
        m_crossFadeSpeed = 1f / curve.CrossFadeTime;
        m_main = new CurveState(curve);
    }

    /// <summary>
    /// Enters the curve at the closest volume point. If nothing is playing it will play the curve from the beginning.
    /// </summary>
    /// <param name="curve">The audio curve to play.</param>
    public void PlayFromClosestVolume(TruckAudioCurve curve)
    {
        if (m_main == null)
        {
            Play(curve);
            return;
        }

        // Sampled before m_main is replaced, because afterwards the old state is gone.
        float volume = m_main.Volume;
        float curveStep = 0.05f;
        float lastDifference = float.MaxValue;

        m_main = new CurveState(curve);

        // Walks forward in 0.05 s steps and stops at the first sample whose difference grows, so
        // the start time is the last sample before it, the closest point found. If the difference
        // never grows, it is the last sample.
        for (float curveTime = 0; curveTime < curve.Length; curveTime += curveStep)
        {
            float currentDifference = Mathf.Abs(curve.GetVolume(curveTime) - volume);
            
            if (currentDifference > lastDifference)
            {
                break;
            }

            lastDifference = currentDifference;
            m_main.CurveTime = curveTime;
        }
    }

    /// <summary>
    /// Enters the curve at the closest pitch point. If nothing is playing it will play the curve from the beginning.
    /// </summary>
    /// <param name="curve">The audio curve to play.</param>
    public void PlayFromClosestPitch(TruckAudioCurve curve)
    {
        if (m_main == null)
        {
            Play(curve);
            return;
        }

        float pitch = m_main.Pitch;
        float curveStep = 0.05f;
        float lastDifference = float.MaxValue;

        m_main = new CurveState(curve);

        // Unlike the volume search, this one is bounded by TotalCurveLength rather than Length.
        for (float curveTime = 0; curveTime < curve.TotalCurveLength; curveTime += curveStep)
        {
            float currentDifference = Mathf.Abs(curve.GetPitch(curveTime) - pitch);

            if (currentDifference > lastDifference)
            {
                break;
            }

            lastDifference = currentDifference;
            m_main.CurveTime = curveTime;
        }
    }

    /// <summary>
    /// Plays the audio curve from a random point. If nothing is playing it will play the curve from the beginning.
    /// </summary>
    /// <param name="curve">The audio curve to play.</param>
    public void PlayFromRandomPoint(TruckAudioCurve curve)
    {
        if (m_main == null)
        {
            Play(curve);
            return;
        }

        m_main = new CurveState(curve);
        // Random.Range with floats can return any value from 0 to TotalCurveLength, both ends
        // included.
        m_main.CurveTime = Random.Range(0, curve.TotalCurveLength);
    }

    ///////////////////////////////////////////////////////////////////////////
    // UPDATE /////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Updates the curve playback.
    /// </summary>
    public void Update()
    {
        // With no main state, output is silence and zero pitch.
        if (m_main == null)
        {
            m_volume = 0;
            m_pitch = 0;
            return;
        }

        // Both states advance by the same delta, so the outgoing curve keeps moving while it
        // fades.
        m_main.Update();
        m_volume = m_main.Volume;
        m_pitch = m_main.Pitch;

        if (m_crossFade != null)
        {
            m_crossFade.Update();
            m_crossFadeRatio += Time.deltaTime * m_crossFadeSpeed;

            // When the fade is complete, the outgoing state is dropped and the main values are
            // used unblended for this frame.
            if (m_crossFadeRatio >= 1)
            {
                m_crossFade = null;
                return;
            }

            // Linear blend of the new and old values. For example, ratio 0.25, new 0.8 and old 0.4
            // give 0.2 + 0.3 = 0.5.
            m_volume *= m_crossFadeRatio;
            m_volume += (1 - m_crossFadeRatio) * m_crossFade.Volume;

            m_pitch *= m_crossFadeRatio;
            m_pitch += (1 - m_crossFadeRatio) * m_crossFade.Pitch;
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // WRAPPER ////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Represents a playback of an <see cref="TruckAudioCurve"/>.
    /// </summary>
    private class CurveState
    {
        public CurveState(TruckAudioCurve curve)
        {
            Curve = curve;
            CurveTime = 0;
        }

        public TruckAudioCurve Curve { get; set; }

        public float CurveTime { get; set; }

        public void Update()
        {
            CurveTime += Time.deltaTime;
        }

        public bool IsFinished
        {
            get
            {
                // Looping curves never finish, and CurveTime keeps growing without limit.
                if (Curve.Loop)
                    return false;

                // Finish is measured against Length, not TotalCurveLength.
                return CurveTime >= Curve.Length;
            }
        }

        public float Volume
        {
            get { return Curve.GetVolume(CurveTime); }
        }

        public float Pitch
        {
            get { return Curve.GetPitch(CurveTime); }
        }
    }
}
