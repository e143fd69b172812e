using UnityEngine;

namespace Causality.Model
{
	/// <summary>
	/// Screen scaling and video settings. scale is screen pixels per UI unit (2 on high-DPI
	/// screens) and mainCameraDimensions the main camera's size in UI units (it fills the screen). EventResolutionChanged
	/// is raised when the screen size changes and whenever video settings are applied.
	/// </summary>
	public class DisplayController : Singleton<DisplayController>
	{
		public delegate void DisplayControllerEvent(DisplayController sender);
		public event DisplayControllerEvent EventResolutionChanged;

		// The UI is laid out for this screen height in UI units, as tk2dScreenScaler.minScreenSize.
		private const float kReferenceHeight = 768.0f;
		// Levels frame their own camera for screens at least this wide (3:2).
		private const float kWideAspect = 1.5f;
		private const int kLowFramerate = 30;

		private int _width;
		private int _height;
		private int _revertWidth;
		private int _revertHeight;
		private bool _revertFullscreen;
		private int _revertAntiAliasing;
		private bool _revertVSync;

		public float scale
		{
			get { return ApplicationController.IsHighDPI ? 2.0f : 1.0f; }
		}

		/// <summary>
		/// The extra scale the game UI gets on screens taller than the reference, from 0 up to 1 at
		/// twice its height.
		/// </summary>
		public float gameUIScale
		{
			get { return Mathf.Clamp(mainCameraDimensions.y / kReferenceHeight, 1.0f, 2.0f) - 1.0f; }
		}

		public Vector2 mainCameraDimensions
		{
			get { return new Vector2(Screen.width, Screen.height) / scale; }
		}

		/// <summary>
		/// Lowers the frame rate to save power; saved in the prefs.
		/// </summary>
		public bool LowerFramerateMode
		{
			get { return PlayerPrefs.GetInt(ApplicationDefs.KEY_OPTION_LOW_FPS) == 1; }
			set
			{
				PlayerPrefs.SetInt(ApplicationDefs.KEY_OPTION_LOW_FPS, value ? 1 : 0);
				PlayerPrefs.Save();
				Application.targetFrameRate = value ? kLowFramerate : ApplicationController.GetTargetFramerate();
			}
		}

		protected override void Awake()
		{
			base.Awake();

			_width = Screen.width;
			_height = Screen.height;
		}

		protected void Start()
		{
			if (LowerFramerateMode)
			{
				Application.targetFrameRate = kLowFramerate;
			}
		}

		protected void Update()
		{
			if (Screen.width != _width || Screen.height != _height)
			{
				RaiseResolutionChanged();
			}
		}

		public bool GetScaleGameCamera()
		{
			return Screen.width >= Screen.height * kWideAspect;
		}

		/// <summary>
		/// Applies the settings and remembers the ones before, for RevertVideoSettings.
		/// </summary>
		public void UpdateVideoSettings(int width, int height, bool fullscreen, int antiAliasing, bool vSync)
		{
			_revertWidth = Screen.width;
			_revertHeight = Screen.height;
			_revertFullscreen = Screen.fullScreen;
			_revertAntiAliasing = QualitySettings.antiAliasing;
			_revertVSync = QualitySettings.vSyncCount != 0;

			ApplyVideoSettings(width, height, fullscreen, antiAliasing, vSync);
		}

		public void RevertVideoSettings()
		{
			ApplyVideoSettings(_revertWidth, _revertHeight, _revertFullscreen, _revertAntiAliasing, _revertVSync);
		}

		private void ApplyVideoSettings(int width, int height, bool fullscreen, int antiAliasing, bool vSync)
		{
			Screen.SetResolution(width, height, fullscreen);
			QualitySettings.antiAliasing = antiAliasing;
			QualitySettings.vSyncCount = vSync ? 1 : 0;

			RaiseResolutionChanged();
		}

		private void RaiseResolutionChanged()
		{
			_width = Screen.width;
			_height = Screen.height;

			if (EventResolutionChanged != null)
			{
				EventResolutionChanged(this);
			}
		}
	}
}
