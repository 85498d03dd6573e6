/*
 * Routes recording and broadcast requests from game code to provider objects that implement
 * IBroadcastProvider. Awake finds providers by reflecting over this component's fields and
 * registers the non-null, active ones in a dictionary keyed by Id. It then calls each one's Awake,
 * and OnDestroy and OnApplicationFocus are forwarded the same way. Every public operation takes an
 * EBroadcastProvider mask, defaulting to k_eAll, and acts on each registered provider whose Id
 * shares a bit with it; the query methods OR the answers together. Results reach callers through
 * the static Action fields, which PreviewRecording uses for OnShowPreview.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ZalnoviaBroadcast : ZalnoviaSingleton<ZalnoviaBroadcast>
{
	/// <summary>
	/// Values are used as bit flags, so one mask such as k_eReplayKit | k_eEveryPlay can select
	/// several providers at once.
	/// </summary>
	public enum EBroadcastProvider
	{
		k_eNone = 0,
		k_eReplayKit = 1,
		k_eEveryPlay = 2,
		/// <summary>
		/// Sets bits 0 to 27, so ANDing it with any provider Id in that range is nonzero and every
		/// registered provider is selected; it is the default mask of every public method below.
		/// </summary>
		k_eAll = 0x0FFFFFFF
	}

	/// <summary>
	/// Paired with a success flag in the recording and broadcast callbacks; None is zero and every
	/// failure code is negative.
	/// </summary>
	public enum RecordError
	{
		None = 0,
		Unknown = -5800,
		UserDeclined = -5801,
		Disabled = -5802,
		FailedToStart = -5803,
		Failed = -5804,
		InsufficientStorage = -5805,
		Interrupted = -5806,
		ContentResize = -5807,
		BroadcastInvalidSession = -5808,
		SystemDormancy = -5809
	}
	
	/// <summary>
	/// Static, so subscribers need no reference to the singleton; a field with no subscribers is
	/// null and must be null-checked before invoking, as PreviewRecording does.
	/// </summary>
	[NonSerialized]
	public static Action<bool, RecordError> OnRecordingStarted;
	[NonSerialized]
	public static Action<bool, RecordError> OnRecordingStopped;

	/// <summary>
	/// Invoked by PreviewRecording with whether a preview can be shown.
	/// </summary>
	[NonSerialized]
	public static Action<bool> OnShowPreview;
	[NonSerialized]
	public static Action<List<string>> OnPreviewFinished;

	[NonSerialized]
	public static Action OnBroadcastStartRequested;
	[NonSerialized]
	public static Action<bool, RecordError> OnBroadcastUIComplete;
	[NonSerialized]
	public static Action<bool, RecordError> OnBroadcastStarted;
	[NonSerialized]
	public static Action<bool, RecordError> OnBroadcastStopped;

	/// <summary>
	/// Contract each provider fulfils; ZalnoviaBroadcast forwards its Unity lifecycle calls, so these
	/// are called by hand rather than by Unity.
	/// </summary>
	public interface IBroadcastProvider
	{
		EBroadcastProvider Id { get; }
		bool IsActive { get; }

		void Awake();
		void OnDestroy();
		void OnApplicationFocus(bool bIsFocused);

		bool IsAvailable();
		bool IsMicrophoneEnabled();
		bool IsRecording();
		bool IsBroadcastingAvailable();
		bool IsBroadcasting();
		bool IsPaused();

		void StartRecording(bool bEnableMic);
		void StopRecording(bool bPreviewImmediately = false);
		void DiscardRecording();
		void PreviewRecording();
		void ShowBroadcastUI(bool bAutoStart = true);
		void StartBroadcast();
		void StopBroadcast();
		void PauseBroadcast();
		void ResumeBroadcast();
	};

	/// <summary>
	/// Serializable so its public fields show and save in the inspector as part of ZalnoviaBroadcast.
	/// </summary>
	[Serializable]
	public class ReplayKitProvider : IBroadcastProvider
	{
		private ZalnoviaBroadcast Settings => ZalnoviaBroadcast.Get;

		public EBroadcastProvider Id => EBroadcastProvider.k_eReplayKit;
		public bool IsActive => false;

		/// <summary>
		/// Header only adds an inspector heading above the fields that follow.
		/// </summary>
		[Header("ReplayKit")]
		public bool m_replayKitActive;

		/// <summary>
		/// Holds bAutoStart from the last ShowBroadcastUI call that passed its availability and
		/// idle checks; starts true to match that parameter's default.
		/// </summary>
		private bool m_bAutoStartBroadcast = true;
		/// <summary>
		/// Gates every log line in this provider; the guarded commands call several queries and
		/// each query logs its own result, so enabling it yields several lines per command.
		/// </summary>
		public bool m_replayKitLogging;

		public void Awake()
		{
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: ReplayKit enabled.");
			}
		}

		public void OnDestroy()
		{

		}

		public void OnApplicationFocus(bool focused)
		{
			// Acts only on losing focus; regaining focus restarts neither a recording nor a
			// broadcast.
			if (!focused)
			{
				bool IsRkAvailable = IsAvailable();
				if (IsRkAvailable)
				{
					bool IsRkRecording = IsRecording();
					bool IsRkBroadcast = IsBroadcasting();

					// A recording running alongside a broadcast is left alone here; the broadcast
					// check below stops the broadcast instead.
					if (IsRkRecording && !IsRkBroadcast)
					{
						StopRecording();

						if (m_replayKitLogging)
						{
							ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stopped recording as application has lost focus.");
						}
					}
				}

				// Checked independently of IsAvailable, so a running broadcast is stopped even
				// when the recording side reports unavailable.
				bool IsRkBroadcastingAvailable = IsBroadcastingAvailable();
				if (IsRkBroadcastingAvailable)
				{
					bool IsRkBroadcasting = IsBroadcasting();

					if (IsRkBroadcasting)
					{
                        StopBroadcast();

						if (m_replayKitLogging)
						{
							ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stop broadcasting as application has paused.");
						}
					}
				}
			}
		}
		/// <summary>
		/// Not part of IBroadcastProvider and not forwarded by ZalnoviaBroadcast, so it runs only if
		/// something calls it directly.
		/// </summary>
		public void OnApplicationQuit()
		{
			bool IsRkAvailable = IsAvailable();
			if (IsRkAvailable)
			{
				bool IsRkRecording = IsRecording();

				// Unlike focus loss, the recording is stopped whether or not a broadcast is
				// running.
				if (IsRkRecording)
				{
					StopRecording();

					if (m_replayKitLogging)
					{
						ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stopped recording as application has quit.");
					}
				}
			}

			bool IsRkBroadcastingAvailable = IsBroadcastingAvailable();
			if (IsRkBroadcastingAvailable)
			{
				bool IsRkBroadcasting = IsBroadcasting();

				if (IsRkBroadcasting)
				{
					StopBroadcast();

					if (m_replayKitLogging)
					{
						ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stop broadcasting as application has quit.");
					}
				}
			}
		}

		public bool IsAvailable()
		{
			bool RkIsAvailable = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is ReplayKit Available = '" + RkIsAvailable + "'.");
			}
			return RkIsAvailable;
		}

		public bool IsMicrophoneEnabled()
		{
			bool IsRkMicrophoneEnabled = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Microphone Enabled = '" + IsRkMicrophoneEnabled + "'.");
			}
			return IsRkMicrophoneEnabled;
		}

		public bool IsRecording()
		{
			bool RkIsRecording = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Recording = '" + RkIsRecording + "'.");
			}
			return RkIsRecording;
		}
	
		public void StartRecording(bool bEnableMic)
		{
			// Acts only when available and not already recording, so a repeated call while
			// recording does nothing.
			bool RkIsAvailable = IsAvailable();
			bool RkIsRecording = IsRecording();

			if (RkIsAvailable && !RkIsRecording)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Start Recording.");
				}
			}
		}

		public void StopRecording(bool bPreviewImmediately = false)
		{
			bool RkIsAvailable = IsAvailable();
			bool RkIsRecording = IsRecording();

			// Mirror of StartRecording: acts only while a recording is running, so stopping when
			// idle does nothing.
			if (RkIsAvailable && RkIsRecording)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stop Recording.");
				}
			}
		}

		public void DiscardRecording()
		{
			bool RkIsAvailable = IsAvailable();
			bool RkIsRecording = IsRecording();

			// Discarding is allowed only once recording has stopped, the same guard
			// PreviewRecording uses.
			if (RkIsAvailable && !RkIsRecording)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Discard Recording.");
				}
			}
		}

		public void PreviewRecording()
		{
			// Stays false in this body, so OnShowPreview subscribers receive false.
			bool RkPreviewAvailable = false;

			bool RkIsAvailable = IsAvailable();
			bool RkIsRecording = IsRecording();
			if (RkIsAvailable && !RkIsRecording)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Preview Recording.");
				}
			}

			// Raised whether or not the guard above passed, so subscribers hear back on every
			// call; the null check covers the case of no subscribers.
			if (ZalnoviaBroadcast.OnShowPreview != null)
			{
				ZalnoviaBroadcast.OnShowPreview(RkPreviewAvailable);
			}
		}

		public bool IsCameraEnabled()
		{
			bool RkIsCameraEnabled = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is ReplayKit camera enabled = '" + RkIsCameraEnabled + "'.");
			}
			return RkIsCameraEnabled;
		}

		public void SetCameraEnabled(bool bEnableCamera)
		{
			bool RkIsAvailable = IsAvailable();

			if (RkIsAvailable)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Camera preview " + (bEnableCamera ? "enabled" : "disabled"));
				}
			}
		}

		public void SetCameraRect(int left, int top, int width, int height)
		{
			bool RkIsAvailable = IsAvailable();

			if (RkIsAvailable)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Setting rect of camera preview to " + left + "," + top + ":" + width + "x" + height);
				}
			}
		}

		public bool IsBroadcastingAvailable()
		{
			bool RkBroadcastingAvailable = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is ReplayKit broadcasting available = '" + RkBroadcastingAvailable + "'.");
			}
			return RkBroadcastingAvailable;
		}

		public void ShowBroadcastUI(bool bAutoStart = true)
		{
			bool RkIsAvailable = IsAvailable();
			bool RkIsRecording = IsRecording();
			bool RkIsBroadcasting = IsBroadcasting();

			// Refuses while a recording or a broadcast is already running; only when it passes is
			// the auto-start choice saved.
			if (RkIsAvailable && !RkIsRecording && !RkIsBroadcasting)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Showing native broadcast UI. AutoStart= " + bAutoStart);
				}

				m_bAutoStartBroadcast = bAutoStart;
			}
		}

		public void StartBroadcast()
		{
			bool RkIsAvailable = IsAvailable ();
			bool RkIsRecording = IsRecording ();
			bool RkIsBroadcasting = IsBroadcasting ();

			// Same guard as ShowBroadcastUI: no start while a recording or another broadcast is
			// running.
			if (RkIsAvailable && !RkIsRecording && !RkIsBroadcasting)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Starting broadcast");
				}
			}
		}

		public void StopBroadcast()
		{
			bool RkIsAvailable = IsAvailable ();
			bool RkIsBroadcasting = IsBroadcasting ();

			// Requires a running broadcast; calling it when idle does nothing.
			if (RkIsAvailable && RkIsBroadcasting)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stopping broadcast");
				}
			}
		}

		public bool IsBroadcasting()
		{
			bool RkIsBroadcasting = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Broadcasting = '" + RkIsBroadcasting + "'.");
			}
			return RkIsBroadcasting;
		}

		public void PauseBroadcast()
		{
			bool RkIsAvailable = IsAvailable ();
			bool RkIsBroadcasting = IsBroadcasting ();
			bool RkIsPaused = IsPaused ();

			// The IsPaused check means pausing an already paused broadcast does nothing;
			// ResumeBroadcast uses the opposite check.
			if (RkIsAvailable && RkIsBroadcasting && !RkIsPaused)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Pausing broadcast");
				}
			}
		}

		public void ResumeBroadcast()
		{
			bool RkIsAvailable = IsAvailable ();
			bool RkIsBroadcasting = IsBroadcasting ();
			bool RkIsPaused = IsPaused ();

			if (RkIsAvailable && RkIsBroadcasting && RkIsPaused)
			{
				if (m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Resuming broadcast");
				}
			}
		}

		public bool IsPaused()
		{
			bool RkIsPaused = false;
			if (m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Paused = '" + RkIsPaused + "'.");
			}
			return RkIsPaused;
		}
	};

	/// <summary>
	/// Awake finds this field by reflection because its type implements IBroadcastProvider, and its
	/// inspector settings, such as the logging flag, are what the provider sees.
	/// </summary>
	public ReplayKitProvider m_replayKitProvider;

    /// <summary>
    /// Union of the Ids of registered providers, built up by AddProvider.
    /// </summary>
    private EBroadcastProvider m_eProvidersActive;
	/// <summary>
	/// Registered providers keyed by Id; created in Awake, so calling any other member before Awake
	/// throws a NullReferenceException when it enumerates this.
	/// </summary>
	private Dictionary<EBroadcastProvider, IBroadcastProvider> m_broadcastProviders;

	void Awake()
	{
		m_broadcastProviders = new Dictionary<EBroadcastProvider, IBroadcastProvider>();

		// Find all provider fields and add them
		FieldInfo[] FoundFields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		foreach (FieldInfo Field in FoundFields)
		{
			// Matches any field whose declared type implements the interface, so adding a provider
			// needs only a new field of such a type on this class.
			if (typeof(IBroadcastProvider).IsAssignableFrom(Field.FieldType))
			{
				// The field value can be null; AddProvider skips null and inactive providers.
				AddProvider(Field.GetValue(this) as IBroadcastProvider);
			}
		}

		// Awake all added providers
		foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
		{
			// Providers are woken only after every field has been scanned, and only those that
			// passed AddProvider's checks.
			Provider.Value.Awake();
		}
	}

	private void AddProvider(IBroadcastProvider provider)
	{
		if (provider != null && provider.IsActive)
		{
			// With one provider of Id k_eReplayKit registered, this gives k_eNone | 1 =
			// k_eReplayKit.
			m_eProvidersActive |= provider.Id;
			// Dictionary.Add throws ArgumentException if two active provider fields report the
			// same Id, which aborts the rest of Awake.
			m_broadcastProviders.Add(provider.Id, provider);
		}
	}

	void OnDestroy()
	{
		// Destroy all associated providers
		foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
		{
			Provider.Value.OnDestroy();
		}
	}

	/// <summary>
	/// Forwarding this Unity callback is what lets a provider such as ReplayKitProvider stop
	/// capture when the app loses focus.
	/// </summary>
	void OnApplicationFocus(bool bIsFocused)
	{
		// Notify all providers the application focus has changed
		foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
		{
			Provider.Value.OnApplicationFocus(bIsFocused);
		}
	}

	/// <summary>
	/// ORs the answers of the selected providers: true when any one of them is available, false
	/// when the mask selects none.
	/// </summary>
	public bool IsAvailable(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bIsAvailable = false;

		foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            // For eProviders = k_eReplayKit (1), a provider keyed k_eReplayKit gives 1 & 1 = 1 and
            // is asked, while one keyed k_eEveryPlay gives 2 & 1 = 0 and is skipped.
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
			{
				bIsAvailable |= Provider.Value.IsAvailable();
			}
        }	

		return bIsAvailable;
	}

	/// <summary>
	/// Same mask filter and OR aggregation as IsAvailable.
	/// </summary>
	public bool IsMicrophoneEnabled(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        bool bIsMicrophoneEnabled = false;

        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                bIsMicrophoneEnabled |= Provider.Value.IsMicrophoneEnabled();
            }
        }

        return bIsMicrophoneEnabled;
	}

	public bool IsRecording(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        bool bIsRecording = false;

        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                bIsRecording |= Provider.Value.IsRecording();
            }
        }
        return (bIsRecording);
    }

    /// <summary>
    /// Passes bEnableMic unchanged to each selected provider; a mask matching no provider makes
    /// this do nothing.
    /// </summary>
    public void StartRecording(bool bEnableMic, EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
				Provider.Value.StartRecording(bEnableMic);
            }
        }
    }

	/// <summary>
	/// bPreviewImmediately is passed through unchanged to each selected provider.
	/// </summary>
	public void StopRecording(bool bPreviewImmediately = false, EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
				Provider.Value.StopRecording(bPreviewImmediately);
            }
        }
	}

	public void DiscardRecording(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.DiscardRecording();
            }
        }
    }

	/// <summary>
	/// ReplayKitProvider raises OnShowPreview once per call it receives.
	/// </summary>
	public void PreviewRecording(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.PreviewRecording();
            }
        }
	}

	/// <summary>
	/// True when any selected provider can broadcast; this is separate from IsAvailable.
	/// </summary>
	public bool IsBroadcastingAvailable(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        bool bIsBroadcastingAvailable = false;

        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                bIsBroadcastingAvailable |= Provider.Value.IsBroadcastingAvailable();
            }
        }
        return (bIsBroadcastingAvailable);
    }

	/// <summary>
	/// bAutoStart reaches every selected provider; ReplayKitProvider stores it only when it is
	/// idle.
	/// </summary>
	public void ShowBroadcastUI(bool bAutoStart = true, EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.ShowBroadcastUI(bAutoStart);
            }
        }
    }

	public void StartBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.StartBroadcast();
            }
        }
    }

	public void StopBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.StopBroadcast();
            }
        }
	}

	/// <summary>
	/// True when any selected provider reports a running broadcast.
	/// </summary>
	public bool IsBroadcasting(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        bool bIsBroadcasting = false;

        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                bIsBroadcasting |= Provider.Value.IsBroadcasting();
            }
        }
        return (bIsBroadcasting);
	}

	public void PauseBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.PauseBroadcast();
            }
        }
	}

	public void ResumeBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                Provider.Value.ResumeBroadcast();
            }
        }
	}

	/// <summary>
	/// True when any selected provider reports paused, even if another selected provider is
	/// broadcasting unpaused.
	/// </summary>
	public bool IsPaused(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
        bool bIsPaused = false;

        foreach (KeyValuePair<EBroadcastProvider, IBroadcastProvider> Provider in m_broadcastProviders)
        {
            if ((Provider.Key & eProviders) != EBroadcastProvider.k_eNone)
            {
                bIsPaused |= Provider.Value.IsPaused();
            }
        }
        return (bIsPaused);
	}
}
