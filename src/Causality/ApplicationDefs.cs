/*
 * Application-wide names and key strings; the name, bundle, version and build date are mutable
 * statics because ApplicationController.LoadBuildInfo overwrites them at startup.
 */
using System;
using Causality;
using Causality.IO;

using UnityEngine;

namespace Causality
{
    public static class ApplicationDefs
    {
        public const string kAppWebsite = "http://www.product-site.example/";

        public static string kAppName = "Causality";
        public static string kAppBundle = "com.example.games.Causality";

        /// <summary>
        /// Parsed into [0, 0, 0] when build data does not replace it; CompareAppVersion treats that
        /// as equal to "0", since missing parts count as zero.
        /// </summary>
        public static string kAppVersion = "0.0.0";
        public static DateTime kAppBuildDate = new DateTime(1987, 1, 1);
        public const string KEY_LAST_FILE = "keyLastFile";
        public const string KEY_LAST_FILE_PATH = "keyLastFilePath";

        public const string KEY_PLAYER_PROGRESS = "keyPlayerProgress";

        public const string KEY_TRACKING_ANALYTICS = "keyTrackingAnalytics";
        public const string KEY_CLIENT_ID = "keyClientID";

        public const string KEY_DEBUG_UNLOCK_ALL = "keyDebugUnlockAll";

        public const string KEY_OPTION_COLOR_BLIND_MODE = "keyOptionColorBlindMode";
        public const string KEY_OPTION_LOW_FPS = "keyOptionLowFPS";

        public const string KEY_LANGUAGE_CODE = "keyLanguageCode";

        public const string KEY_AUDIO_SFX = "keyAudioSFX";
        public const string KEY_AUDIO_MUSIC = "keyAudioMusic";

    }
}
