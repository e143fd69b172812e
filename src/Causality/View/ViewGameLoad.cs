/*
 * Prepares a level before gameplay. Showing the view resolves the level XML and theme, reports the
 * screen to analytics, then starts a coroutine that unloads unused assets and waits a frame. It
 * then waits for GameLevelLoader to build the level, waits one more frame, and calls
 * OnShowComplete itself.
 */
using System.Collections;

using Causality.Game;
using Causality.Model;
using Causality.Model.Data;
using UnityEngine;
using UView;

namespace Causality.View
{
    public sealed class ViewGameLoad : AbstractView
    {
        private LevelVO _level;
        private ThemeVO _theme;
        private string _levelData;

        public ViewGameLoad()
        {

        }

        protected override void OnCreate()
        {

        }

        protected override void OnShowStart(object data)
        {
            // Expects a LevelVO, or the level XML itself when the editor tests a level; that one
            // has no level and plays in a random theme's background scene.
            _level = data as LevelVO;
            // A LevelVO's XML is read from the Resources TextAsset named by its file path; any
            // other non-string data leaves both fields null.
            _levelData = _level != null ? Resources.Load<TextAsset>(_level.file).ToString() : data as string;
            _theme = _level != null ? Singleton<DataController>.instance.GetThemeForLevel(_level) : Singleton<DataController>.instance.GetRandomTheme();

            // The id is padded to three digits, so id 7 is tracked as "LevelLoad/007".
            Singleton<AnalyticsController>.instance.TrackScreen("LevelLoad/" + (_level != null ? _level.trackedId.ToString("000") : "Test"));

            StartCoroutine(RoutineLoad());
        }

        private IEnumerator RoutineLoad()
        {
            Resources.UnloadUnusedAssets();

            yield return null;

            yield return StartCoroutine(GameLevelLoader.RoutineLoadLevel(_level, _levelData, _theme, this));

            yield return null;

            OnShowComplete();
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();

            // Runs only after loading ends, opening an iris transition into ViewGame with the same
            // level.
            OpenOverlay<OverlayTransitionIris>(TransitionVO.Out<ViewGame>(_level), null);
        }
    }
}
