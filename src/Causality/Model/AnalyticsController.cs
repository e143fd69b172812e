/*
 * Sends gameplay, achievement and error data to Google Universal Analytics through a
 * GoogleUniversalAnalytics tracker that is built during Awake. The opt-in flag is kept in
 * PlayerPrefs and copied into the tracker's analyticsDisabled switch when the tracker is set up.
 * Setup gives each install a persistent client ID and sends an initial screen view. Once per app
 * version it also sends a batch of device information events. Outside the editor it hooks the
 * Unity log so that errors and exceptions become exception hits. Reset deletes the client ID and
 * rebuilds the tracker, which produces a new ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Causality.Model
{
	public class AnalyticsController : Singleton<AnalyticsController>
	{
		public string appTrackingID = string.Empty;
		public bool analyticsInEditor;

		private AnalyticsController _instance;
		private bool _init;
		private bool _trackingAnalytics;
		private string _hostName;
		private string _clientID;
		private GoogleUniversalAnalytics _tracker;

		/// <summary>
		/// Holds the last error text and stack trace that were sent, so HandleLog can drop
		/// immediate repeats.
		/// </summary>
		private string prevExceptionLogString = string.Empty;
		private string prevExceptionStrackTrace = string.Empty;

		public string hostname { get { return _hostName; } }

		public bool analyticsTrackingEnabled
		{
			get { return _trackingAnalytics; }
			set
			{ 
				// The setter only saves the choice; the tracker's analyticsDisabled takes its
				// value from it the next time SetupGoogleAnalyticsTracker runs.
				_trackingAnalytics = value;
				PlayerPrefs.SetInt(ApplicationDefs.KEY_TRACKING_ANALYTICS, (value ? 1 : 0));
			}
		}

		protected override void Awake()
		{
			base.Awake();

			_init = false;
			_instance = this;
			// Tracking is on only outside the editor, unless analyticsInEditor is set. Even then
			// it needs either no stored choice or a stored value of 1, so a fresh install defaults
			// to on.
			_trackingAnalytics = (analyticsInEditor || !Application.isEditor) && (!PlayerPrefs.HasKey(ApplicationDefs.KEY_TRACKING_ANALYTICS) || PlayerPrefs.GetInt(ApplicationDefs.KEY_TRACKING_ANALYTICS) == 1);

			Init();
		}

		#region Events and Cleanup
		protected void OnDisable()
		{
			_tracker.closeOfflineCacheFile();

			// Matches the condition under which HandleLog is attached.
			if (!Application.isEditor)
			{
				Application.logMessageReceived -= HandleLog;
			}
		}
		#endregion

		#region Set-up
		private void Init()
		{
			if (_init)
				return;

			_hostName = string.Empty;

			SetupGoogleAnalyticsTracker();

			_init = true;
		}
		#endregion

		#region Control
		public void Reset()
		{
			PlayerPrefs.DeleteKey(ApplicationDefs.KEY_CLIENT_ID);

			if (_init && _tracker != null)
			{
				_tracker.closeOfflineCacheFile();
				// Detaches the old log handler before setup attaches it again, so HandleLog is
				// never subscribed twice. Because the key was deleted, setup creates a new client
				// ID.
				Application.logMessageReceived -= HandleLog;
				SetupGoogleAnalyticsTracker();
			}
		}

		public void TrackScreen(string screenName)
		{
			_tracker.sendAppScreenHit(screenName);
		}

		public void TrackLevelStart(int id)
		{
			// Level IDs are zero-padded to three digits, so 7 becomes "007".
			_tracker.sendEventHit("Level", "Start", id.ToString("000"), -1);
		}

		public void TrackLevelEnd(int id, bool complete, Dictionary<string, object> metrics)
		{
			if (complete)
			{
				// playtime must be a boxed float in seconds and is sent as whole milliseconds, so
				// 12.3456 becomes 12346.
				_tracker.sendEventHit("Level", "Complete", id.ToString("000"), Mathf.RoundToInt((float)metrics["playtime"] * 1000));
			}
			else
			{
				_tracker.sendEventHit("Level", "Quit", id.ToString("000"), Mathf.RoundToInt((float)metrics["playtime"] * 1000));
			}
		}

		public void TrackLevelRestart(int id, Dictionary<string, object> metrics)
		{
			_tracker.sendEventHit("Level", "Restart", id.ToString("000"), Mathf.RoundToInt((float)metrics["playtime"] * 1000));
		}

		public void TrackLevelParadox(int id, Dictionary<string, object> metrics)
		{
			_tracker.sendEventHit("Level", "Paradox", id.ToString("000"), Mathf.RoundToInt((float)metrics["playtime"] * 1000));
		}

		public void TrackAchievement(string achievementName)
		{
			TrackEvent("Achievement", achievementName);
		}

		public void TrackEvent(string category, string action, string label = "", int value = 0)
		{
			_tracker.sendEventHit(category, action, label, value);
		}
		#endregion
		
		#region Private
		private void SetupGoogleAnalyticsTracker()
		{
			if (PlayerPrefs.HasKey(ApplicationDefs.KEY_CLIENT_ID))
			{
				_clientID = PlayerPrefs.GetString(ApplicationDefs.KEY_CLIENT_ID);
			}

			// A new ID is made when none is stored or the stored one is shorter than eight
			// characters.
			if (_clientID == null || _clientID.Length < 8 || !PlayerPrefs.HasKey(ApplicationDefs.KEY_CLIENT_ID))
			{
				// Use POSIX time and some random numbers + xor'ed device info values
				int deviceHash = SystemInfo.graphicsDeviceName.GetHashCode() ^ SystemInfo.graphicsDeviceVersion.GetHashCode() ^ SystemInfo.operatingSystem.GetHashCode() ^ SystemInfo.processorType.GetHashCode();
				// Three 32-bit values, each written as eight hex digits, make a 24-character ID.
				// Negative hashes print as their two's-complement hex, so they also take eight
				// digits.
				_clientID = GetPOSIXTime().ToString("X8") + UnityEngine.Random.Range(0, int.MaxValue).ToString("x8") + deviceHash.ToString("X8");
				PlayerPrefs.SetString(ApplicationDefs.KEY_CLIENT_ID, _clientID);
				PlayerPrefs.Save();
			}

			string offlineCacheFilename = Application.persistentDataPath + "/GUA-offline-queue.dat";

			_tracker = new GoogleUniversalAnalytics();
			bool logHitsToConsole = true;
			_tracker.initialize(_instance, _instance.appTrackingID, _clientID, ApplicationDefs.kAppName, ApplicationDefs.kAppVersion, logHitsToConsole, offlineCacheFilename);
			// The tracker is created even when tracking is off, so the Track methods always have
			// an object to call; only the hits below are skipped.
			_tracker.analyticsDisabled = !analyticsTrackingEnabled;

			if (!_tracker.analyticsDisabled)
			{
				_tracker.beginHit(GoogleUniversalAnalytics.HitType.Screenview);
				_tracker.addScreenResolution(Screen.currentResolution.width, Screen.currentResolution.height);
				_tracker.addViewportSize(Screen.width, Screen.height);
				_tracker.addScreenName("Init");
				_tracker.sendHit();

				// If this is the first time the app has been run send some one off events
				string SystemInfoUniqueIdentifier = "SystemInfo_since_v" + ApplicationDefs.kAppVersion;
				string SystemInfoSentCacheID = "GoogleUniversalAnalytics_" + SystemInfoUniqueIdentifier;
				// The PlayerPrefs key includes the app version, so this batch goes out once per
				// version, and only when the tracker reports that the internet is reachable.
				if (logHitsToConsole && _tracker.internetReachable && !PlayerPrefs.HasKey(SystemInfoSentCacheID))
				{
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "ScreenResolution", string.Empty + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "ViewportSize", string.Empty + Screen.width + "x" + Screen.height);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "ScreenDPI", ((int)Screen.dpi).ToString(), (int)Screen.dpi);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "operatingSystem", SystemInfo.operatingSystem);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "processorType", SystemInfo.processorType);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "processorCount", SystemInfo.processorCount.ToString(), SystemInfo.processorCount);
					// Memory sizes in the label are rounded down to multiples of 128 MB, or 16 MB
					// for graphics, so 8191 becomes 8064. The exact figure goes in the event
					// value.
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "systemMemorySize", (128 * (SystemInfo.systemMemorySize / 128)).ToString(), SystemInfo.systemMemorySize);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsMemorySize", (16 * (SystemInfo.graphicsMemorySize / 16)).ToString(), SystemInfo.graphicsMemorySize);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsDeviceName", SystemInfo.graphicsDeviceName);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsDeviceID", SystemInfo.graphicsDeviceID.ToString(), SystemInfo.graphicsDeviceID);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID.ToString(), SystemInfo.graphicsDeviceVendorID);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString(), SystemInfo.graphicsShaderLevel);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "graphicsMultiThreaded", SystemInfo.graphicsMultiThreaded ? "yes" : "no", SystemInfo.graphicsMultiThreaded ? 1 : 0);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "deviceType", SystemInfo.deviceType.ToString());
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportsShadows", SystemInfo.supportsShadows ? "yes" : "no", SystemInfo.supportsShadows ? 1 : 0);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString(), SystemInfo.supportedRenderTargetCount);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "deviceModel", SystemInfo.deviceModel);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportsAccelerometer", SystemInfo.supportsAccelerometer ? "yes" : "no", SystemInfo.supportsAccelerometer ? 1 : 0);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportsGyroscope", SystemInfo.supportsGyroscope ? "yes" : "no", SystemInfo.supportsGyroscope ? 1 : 0);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportsLocationService", SystemInfo.supportsLocationService ? "yes" : "no", SystemInfo.supportsLocationService ? 1 : 0);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportsVibration", SystemInfo.supportsVibration ? "yes" : "no", SystemInfo.supportsVibration ? 1 : 0);
					SendSystemInfoEvent(SystemInfoUniqueIdentifier, "supportsImageEffects", SystemInfo.supportsImageEffects ? "yes" : "no", SystemInfo.supportsImageEffects ? 1 : 0);

					// The send time is stored as the marker value, but only the key's presence is
					// ever checked.
					PlayerPrefs.SetInt(SystemInfoSentCacheID, GetPOSIXTime());
					PlayerPrefs.Save();
				}

				if (!Application.isEditor)
				{
					Application.logMessageReceived += HandleLog;
				}
			}
		}

		private int GetPOSIXTime()
		{
			// Returns whole seconds since the Unix epoch, measured in UTC.
			DateTime dt1970 = new DateTime(1970, 1, 1);
			DateTime current = DateTime.UtcNow;
			TimeSpan span = current - dt1970;
			return (int)span.TotalSeconds;
		}

		/**
		 * Called whenever an exception is logged in the Unity Debug Console
		 */
		private void HandleLog(string logString, string stackTrace, LogType type)
		{
			if (type == LogType.Warning || type == LogType.Log)
				return;

			if (type == LogType.Assert || type == LogType.Error || type == LogType.Exception)
			{
				// Error is reported as non-fatal, while Assert and Exception are reported as
				// fatal.
				bool isFatal = (type != LogType.Error);

				_tracker.cancelHit();

				// A message whose text and stack trace both match the previous one is not sent
				// again. Any different entry in between resets this.
				if (!prevExceptionLogString.Equals(logString) || !prevExceptionStrackTrace.Equals(stackTrace))
				{
					_tracker.sendExceptionHit("(" + type.ToString() + ")" + logString + ":\n" + stackTrace, isFatal);
				}

				// Nulls are stored as empty strings so the Equals calls above never run on null.
				prevExceptionLogString = logString != null ? logString : string.Empty;
				prevExceptionStrackTrace = stackTrace != null ? stackTrace : string.Empty;
			}
		}

		/// <summary>
		/// The category is the per-version identifier. A label is added only when it is non-null,
		/// and a value only when it is zero or more, so the -1 default leaves the value out.
		/// </summary>
		private void SendSystemInfoEvent(string eventCategory, string eventAction, string eventLabel = null, int eventValue = -1)
		{
			// If analytics is disabled don't send any system info
			if (_tracker.analyticsDisabled)
				return;

			_tracker.beginHit(GoogleUniversalAnalytics.HitType.Event);
			_tracker.addEventCategory(eventCategory);
			_tracker.addEventAction(eventAction);
			if (eventLabel != null)
				_tracker.addEventLabel(eventLabel);
			if (eventValue >= 0)
				_tracker.addEventValue(eventValue);
			_tracker.addNonInteractionHit();
			_tracker.sendHit();
		}
		#endregion
	}
}
