/*
 * Holds app-wide state as statics, set up once by the instance's Awake: build info loaded into
 * ApplicationDefs, the parsed app version, display flags, the tweening library, the view
 * controller and the input manager. Awake must run before any static reader; CompareAppVersion in
 * particular dereferences the parsed version and throws until then. Other code reads the flags and
 * providers through static properties, while EventGameOverlay reports fade overlay changes coming
 * from the view controller. dataProvider stays null until SetDataProvider is called.
 */
using System;

using UnityEngine;
using DG.Tweening;
using Causality;
using Causality.Game;
using Causality.Game.States;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;
using Causality.Model.Services;

using InControl;

namespace Causality
{
    public class ApplicationController : MonoBehaviour
    {
        /// <summary>
        /// Splits a dotted version into integer parts, e.g. "1.10.2" gives [1, 10, 2]; null or
        /// empty counts as "0", giving [0]. Any part that is not an integer, including an empty one
        /// as in "1..2", makes int.Parse throw FormatException.
        /// </summary>
        private class AppVersion
        {
            public int[] parts
            {
                get;
                private set;
            }

            public AppVersion(string version)
            {
                if(string.IsNullOrEmpty(version))
                {
                    version = "0";
                }

                var parts = version.Split('.');
                var i = 0;
                var l = parts.Length;
                if(l > 0)
                {
                    this.parts = new int[l];
                    for(; i < l; i++)
                    {
                        this.parts[i] = int.Parse(parts[i]);
                    }
                }
                else
                {
                    version = "0";
                }
            }
        }

        public delegate void ApplicationControllerEvent(ApplicationController sender, bool active);

        public static event ApplicationControllerEvent EventGameOverlay;

        private static ApplicationController _instance;
        private static AppVersion _version;

        public static ApplicationController instance
        {
            get
            {
                return _instance;
            }
        }

        public static Platform platform
        {
            get;
            private set;
        }

        /// <summary>
        /// True for both LAN and carrier data; false only when Unity reports NotReachable.
        /// </summary>
        public static bool HasInternetConnection
        {
            get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork || Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork; }
        }

        public static bool IsHighDPI
        {
            get;
            private set;
        }

        public static bool IsHighDPIAssets
        {
            get;
            private set;
        }

        public static bool ReflectionsEnabled
        {
            get;
            set;
        }

        public static float renderTextureScale
        {
            get;
            private set;
        }

        public static IGameDataProvider dataProvider
        {
            get;
            private set;
        }

        public static UView.ViewController viewController
        {
            get;
            private set;
        }

        public bool testInternetBlocked;
        public bool testRetina;
        public float testRenderTextureScale = 1.0f;
        public Platform testPlatformType;

        public InControlManager prefabInControl;

        protected void Awake()
        {
            _instance = this;

            ZPlayerPrefs.Initialize("YOUR_PREFS_PASSWORD", "YOUR_PREFS_SALT");

            // Runs before _version is built below, so the parsed version reflects build data when
            // it loads.
            LoadBuildInfo();

            DOTween.Init(true, true, LogBehaviour.Default);

            Application.targetFrameRate = GetTargetFramerate();
            // 200 dpi or more counts as high DPI; testRetina forces it only inside the editor.
            IsHighDPI = (Screen.dpi >= 200.0f || (testRetina && Application.isEditor));
            IsHighDPIAssets = GetUseRetinaAssets();
            ReflectionsEnabled = GetUseReflections();
            renderTextureScale = GetRenderTextureScale();

            // Picks the sprite collection resolution from IsHighDPIAssets, which
            // GetUseRetinaAssets returns as true, so "2x" is chosen.
            tk2dSystem.CurrentPlatform = IsHighDPIAssets ? "2x" : "1x";

            platform = Platform.Desktop;

            _version = new AppVersion(ApplicationDefs.kAppVersion);

            // A ViewController must already exist in the scene; FindObjectOfType returns null
            // otherwise and the subscriptions below would throw.
            viewController = FindObjectOfType<UView.ViewController>();
            // The fade opens under the overlays over the game or the level select and closes after them: EventGameOverlay
            // tells their input so.
            viewController.EventShowComplete += HandleViewEvent;
            viewController.EventHideComplete += HandleViewEvent;

            Instantiate(prefabInControl);
        }

        /// <summary>
        /// Both show-complete and hide-complete land here; views other than the fade are ignored,
        /// and for the fade, listeners get the view controller's current open state rather than
        /// which event fired.
        /// </summary>
        void HandleViewEvent(UView.ViewController sender, Type view, UView.ViewDisplayMode displayMode)
        {
            if (view == typeof(Causality.View.OverlayFade) && EventGameOverlay != null)
            {
                EventGameOverlay(this, sender.IsOverlayOpen<Causality.View.OverlayFade>());
            }
        }

        public static void SetDataProvider(IGameDataProvider dp)
        {
            dataProvider = dp;
        }

        /// <summary>
        /// The empty catch swallows any failure, such as missing build data; fields assigned before
        /// the failing line keep their new values and the rest keep ApplicationDefs' defaults.
        /// </summary>
        static void LoadBuildInfo()
        {
            try
            {
                var buildData = Resources.Load<BuildQueue.BuildData>("buildData");
                ApplicationDefs.kAppName = buildData.projectName;
                ApplicationDefs.kAppBundle = buildData.projectBundleIndentifier;
                ApplicationDefs.kAppVersion = buildData.GetBuildVersion();
                ApplicationDefs.kAppBuildDate = DateTime.Parse(buildData.lastBuildDate);

            }
            catch { }
        }

        /// <summary>
        /// Compares the running version with the given one part by part, missing parts counting as
        /// 0: returns -1 if ours is newer, 1 if the given one is newer, 0 if equal. Example: ours
        /// "1.2.0" against "1.10" gives 1 at the second part (2 &lt; 10); "1.2" against "1.2.0"
        /// gives 0.
        /// </summary>
        public static int CompareAppVersion(string version)
        {
            var test = new AppVersion(version);
            var maxL = Mathf.Max(test.parts.Length, _version.parts.Length);
            for(var i = 0; i < maxL; ++i)
            {
                var ourPart = (i >= _version.parts.Length ? 0 : _version.parts[i]);
                var targPart = (i >= test.parts.Length ? 0 : test.parts[i]);
                if(ourPart > targPart)
                {
                    return -1;
                }
                else if(ourPart < targPart)
                {
                    return 1;
                }
            }
            
            return 0;
        }

        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public static int GetTargetFramerate()
        {
            return 60;
        }

        public static bool GetUseRetinaAssets()
        {
            return true;
        }

        public static int GetMaxSupportedAliasing()
        {
            return 8;
        }

        public static bool GetUseReflections()
        {
            return true;
        }

        public static float GetRenderTextureScale()
        {
            return 1.0f;
        }
    }
}
