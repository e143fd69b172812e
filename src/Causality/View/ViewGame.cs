/*
 * Runs gameplay for one level. On create it finds the scene's engine, display, input and camera
 * components. On show it sets up the theme, analytics, GUI overlay, display and any tutorial, then
 * an intro coroutine zooms the camera in. Each frame OnViewUpdate checks whether the last timeline
 * is complete and the display has reached its completion slot. RoutineLevelComplete then records
 * the result and moves on through an iris to the next level, a white fade for a finished set, or a
 * return to level select. Without a LevelVO it plays the display's theme and exits to the level
 * editor; hiding unloads the scene played.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using Causality.Game;
using Causality.Game.Display;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;
using UView;

namespace Causality.View
{
    //================================================================================
    // ViewGame
    //================================================================================
    public sealed class ViewGame : AbstractViewWithSelectables
    {
        //================================================================================
        // Members
        //================================================================================
        private GameEngine _engine;
        private GameDisplay _display;
        private SceneComponents _sceneComponents;
        private GameInputController _inputController;

        private LevelVO _level;
        private ThemeVO _theme;

        /// <summary>
        /// Set when completion is detected and cleared 0.1 s later in RoutineLevelComplete, so
        /// OnViewUpdate cannot start that routine twice meanwhile.
        /// </summary>
        private bool _locked;
        /// <summary>
        /// Once true, completion checks stop and hiding no longer reports the level as ended
        /// unfinished.
        /// </summary>
        private bool _levelComplete;
        /// <summary>
        /// Limits paradox tracking to one report per view instance; nothing resets it.
        /// </summary>
        private bool _trackedParadox;

        //================================================================================
        // Constructor
        //================================================================================
        public ViewGame() : base() {}

        //================================================================================
        // Public
        //================================================================================
        public LevelVO level
        {
            get { return _level; }
        }

        protected override void OnCreate()
        {
            // FindObjectOfType returns null when no such object exists in the loaded scenes.
            _sceneComponents = FindObjectOfType<SceneComponents>();
            _display = FindObjectOfType<GameDisplay>();
            _engine = FindObjectOfType<GameEngine>();
            _inputController = FindObjectOfType<GameInputController>();
        }

        protected override void OnShowStart(object data)
        {
            // The camera stops clearing while the game shows; OnHideComplete restores SolidColor.
            Camera.main.clearFlags = CameraClearFlags.Nothing;

            if (data is LevelVO)
            {
                _level = (data as LevelVO);
                _theme = Singleton<DataController>.instance.GetThemeForLevel(_level);

                // trackedId is padded to three digits, so 7 becomes Level/007.
                Singleton<AnalyticsController>.instance.TrackScreen("Level/" + _level.trackedId.ToString("000"));
                Singleton<AnalyticsController>.instance.TrackLevelStart(_level.trackedId);
                Singleton<PlayerController>.instance.PlayLevel(_level);

            }
            else
            {
                // Without a LevelVO, _level stays null, which also skips the tutorial, completion
                // checks and paradox tracking.
                _theme = _display.theme;
            }

            this.OpenOverlay<OverlayGameGUI>(_level);
            _display.Setup(_engine, _sceneComponents);

            // The tutorial field is a Resources path; null or empty means no tutorial.
            if (_level != null && _level.tutorial != null && _level.tutorial.Length > 0)
            {
                var tutorial = Instantiate<AbstractTutorialDisplay>(Resources.Load<AbstractTutorialDisplay>(_level.tutorial));
                tutorial.Setup(_engine, _display);
            }

            StartCoroutine(RoutineLevelIntro());
        }

        private IEnumerator RoutineLevelIntro()
        {
            yield return null;

            // One frame in, the display is drawn at playhead -2, then three more frames pass
            // before the intro starts.
            _display.playhead = -2.0f;
            _display.UpdateDisplay();

            yield return null;
            yield return null;
            yield return null;

            this.OnShowComplete();
            this.PlayCameraIn();
            // Yielding the IEnumerator runs the intro as a nested coroutine and resumes only when
            // it ends.
            yield return _display.RoutineIntro();
            _display.Ready();

            // Engine updates are watched only after the intro, so paradoxes before Ready are not
            // tracked.
            _engine.EventUpdated += HandleEngineUpdated;
        }

        private void HandleEngineUpdated(GameEngine sender)
        {
            if (_engine.currentTimeline.HasParadox == true && _trackedParadox == false && _level != null)
            {
                _trackedParadox = true;
                Singleton<AnalyticsController>.instance.TrackLevelParadox(_level.trackedId, _display.GetMetrics());
            }
        }

        protected override void OnHideStart()
        {
            _engine.EventUpdated -= HandleEngineUpdated;

            if (_level != null)
            {
                // Leaving a level that was not completed reports it as ended with a false result.
                if (_levelComplete == false)
                {
                    Singleton<AnalyticsController>.instance.TrackLevelEnd(_level.trackedId, false, _display.GetMetrics());
                }

                // The unload runs asynchronously and is not waited on before the hide completes.
                SceneManager.UnloadSceneAsync(_level.scene);
            }
            else
            {
                SceneManager.UnloadSceneAsync(_theme.backgroundScene);
            }

            this.CloseOverlay<OverlayGameGUI>();
            this.OnHideComplete();
        }

        protected override void OnHideComplete()
        {
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            base.OnHideComplete();
        }

        protected override void OnViewUpdate()
        {
            if (_locked == true) return;

            if (_inputController.IsTimeChanging == false && _levelComplete == false && _level != null)
            {
                // Completion needs the timeline complete, the display slot at or past completeSlot
                // and no further timeline after it.
                if (_engine.currentTimeline.IsComplete == true && _display.currentSlot >= _engine.currentTimeline.completeSlot && _engine.currentTimeline.next == null)
                {
                    _locked = true;
                    this.CompleteLevel();
                }
            }
        }

        //================================================================================
        // Level Flow
        //================================================================================
        public void CompleteLevel()
        {
            StartCoroutine(RoutineLevelComplete());
        }

        private IEnumerator RoutineLevelComplete()
        {
            yield return new WaitForSeconds(0.1f);
            _locked = false;
            // If the player began changing time during the 0.1 s wait, completion is dropped;
            // _locked is already clear, so a later update can detect it again.
            if (_inputController.IsTimeChanging == true) yield break;

            _inputController.enabled = false;
            _levelComplete = true;

            yield return null;

            Singleton<AnalyticsController>.instance.TrackLevelEnd(_level.trackedId, true, _display.GetMetrics());

            var result = Singleton<PlayerController>.instance.CompleteLevel(_level);
            Singleton<AchievementController>.instance.UpdateAchievements(result, _engine);

            yield return new WaitForSeconds(0.2f);

            // The wait ends 0.4 s before the display's completion sequence finishes: a
            // ShowComplete of 1.5 s gives 1.1 s.
            var delay = _display.ShowComplete() - 0.4f;

            yield return new WaitForSeconds(delay);

            yield return null;

            var nextLevel = Singleton<DataController>.instance.GetLevelForID(_level.nextID);
            // A next level goes through an iris into ViewGameLoad; otherwise a finished set gets
            // the white fade and anything else returns to level select with the result.
            if (nextLevel != null)
            {
                this.PlayCameraOut();
                this.OpenOverlay<OverlayTransitionIris>(TransitionVO.In<ViewGameLoad>(nextLevel, 0.0f, false, true, Color.black));
            }
            else if (result.setCompleted == true)
            {
                yield return RoutineSetComplete(result, 0.0f);
            }
            else
            {
                yield return RoutineExitToMenu(result, 0.0f);
            }
        }

        public void ExitToMenu(object data, float delay)
        {
            // The GUI overlay is hidden only if found, and input is disabled before the delayed
            // exit starts.
            var gui = FindObjectOfType<OverlayGameGUI>();
            if (gui != null)
            {
                gui.HideGUI();
            }

            _inputController.enabled = false;
            StartCoroutine(RoutineExitToMenu(data, delay));
        }

        private IEnumerator RoutineExitToMenu(object data, float delay)
        {
            yield return new WaitForSeconds(delay);

            Singleton<MusicController>.instance.Play("musicLevelSelect", 1.0f, 2.0f, 0.5f, 1.0f);

            this.PlayCameraOut();
            // A level tested from the editor has no LevelVO and goes back to the editor.
            this.OpenOverlay<OverlayTransitionIris>(_level == null ? TransitionVO.InAndOut<ViewLevelEditor>(null, reverse: true) : TransitionVO.InAndOut<ViewLevelSelect>(data, reverse: true));
        }

        private IEnumerator RoutineSetComplete(object data, float delay)
        {
            yield return new WaitForSeconds(delay);

            Singleton<MusicController>.instance.Play("musicLevelSelect", 1.5f, 2.0f, 0.0f, 1.0f);

            Singleton<AudioController>.instance.Play("transitionLevelOut", "Level Select", 0.4f, 1.0f);
            
            this.PlayCameraOut();
            // White makes OverlayTransition's fade-out last 1.0 s instead of 0.4 s, since its red
            // channel is above 0.9.
            this.OpenOverlay<OverlayTransition>(TransitionVO.InAndOut<ViewLevelSelect>(data, fadeColor: Color.white));
        }

        //================================================================================
        // Internal Impl
        //================================================================================
        private void PlayCameraIn()
        {
            // Both cameras take cameraGame's size as base: they jump 2 units out and tween back
            // over 0.5 s, so 5 jumps to 7 and returns to 5.
            _sceneComponents.cameraGame.DOKill();
            _sceneComponents.cameraGameTop.DOKill();

            var size = _sceneComponents.cameraGame.orthographicSize;
            _sceneComponents.cameraGame.orthographicSize = size + 2.0f;
            _sceneComponents.cameraGameTop.orthographicSize = size + 2.0f;

            _sceneComponents.cameraGame.DOOrthoSize(size, 0.50f).SetEase(Ease.OutQuad);
            _sceneComponents.cameraGameTop.DOOrthoSize(size, 0.50f).SetEase(Ease.OutQuad);
        }

        private void PlayCameraOut()
        {
            // Killing first stops an unfinished zoom-in; both cameras then widen by 2 over 0.35 s
            // from cameraGame's current size.
            _sceneComponents.cameraGame.DOKill();
            _sceneComponents.cameraGameTop.DOKill();

            var size = _sceneComponents.cameraGame.orthographicSize;
            _sceneComponents.cameraGame.DOOrthoSize(size + 2.0f, 0.35f).SetEase(Ease.InQuad);
            _sceneComponents.cameraGameTop.DOOrthoSize(size + 2.0f, 0.35f).SetEase(Ease.InQuad);
        }
    }
}
