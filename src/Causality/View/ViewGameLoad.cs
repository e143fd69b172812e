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
            // Expects a LevelVO; any other argument leaves _level null and the next line throws.
            _level = data as LevelVO;
            _levelData = Resources.Load<TextAsset>(_level.file).ToString();
            _theme = Singleton<DataController>.instance.GetThemeForLevel(_level);

            // Screen name pads the tracked id to at least three digits, so trackedId 7 is reported
            // as "LevelLoad/007".
            Singleton<AnalyticsController>.instance.TrackScreen("LevelLoad/" + _level.trackedId.ToString("000"));

            StartCoroutine(RoutineLoad());
        }

        private IEnumerator RoutineLoad()
        {
            Resources.UnloadUnusedAssets();

            // Waits one frame after starting the unload before building the level.
            yield return null;

            yield return StartCoroutine(GameLevelLoader.RoutineLoadLevel(_level, _levelData, _theme, this));

            yield return null;

            // Called here rather than by the base class, so the iris transition only opens after
            // the level has finished building.
            OnShowComplete();
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();

            OpenOverlay<OverlayTransitionIris>(TransitionVO.Out<ViewGame>(_level), null);
        }
    }
}
