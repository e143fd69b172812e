/*
 * Runs a level-select screen that pages sideways between a title page (index -1) and one page per
 * level set, all driven by one scroll value in world units (page × 11). On show it loads the
 * "SceneLevels" scene additively and finds its 3D objects. It builds one ComponentLevelSet per
 * data set, then plays the intro, the unlock sequence or the plain page transition. Every change
 * to levelSetScroll, whether from MoveToPage tweens or from drags in OnViewUpdate, runs
 * UpdateLevelSetTransitions, which blends set visibility, tesseract and star rotation, camera zoom
 * and height, the title animation, the page dots and the noise. Selecting a level shows the
 * highlight and tooltip and dims the dots through selectedFade, and playing it runs
 * RoutinePlayLevel. The flags _locked, _blockInput and _enteringLevel gate all input.
 */
using UnityEngine;

using System.Collections;

using Causality.IO;
using Causality.Model;
using Causality.Game.Display.FX;
using Causality.Model.Data;
using Causality.View.Components.LevelSelect;

using DG.Tweening;

using UView;

namespace Causality.View
{
	public sealed class ViewLevelSelect : AbstractViewWithSelectables
	{
		/// <summary>
		/// Scroll distance between neighbouring pages: set i sits at scroll i*11 and the title page
		/// at -11.
		/// </summary>
		const float kPageWidth = 11.0f;
		/// <summary>
		/// Smallest sampled horizontal movement on release that counts as a flick to a neighbouring
		/// page in HandleMouseUp.
		/// </summary>
		const float kPageSwipeDelta = 1.0f;

		/// <summary>
		/// kMaxSwipeDelta caps how far one frame of dragging can move the scroll. kClickDelta is
		/// the total pointer travel below which a release is treated as a click.
		/// </summary>
		const float kMaxSwipeDelta = 1.1f;
		const float kClickDelta = 11.0f;

		/// <summary>
		/// Multiplied by the scroll position in pages, so page 2 turns the tesseract by 150 on each
		/// axis.
		/// </summary>
		const float kTesseractSpinAmount = 75;

		/// <summary>
		/// Dots are centred on the lower anchor: with 3 sets there are 4 dots, starting at -30 and
		/// placed at -30, -10, 10 and 30.
		/// </summary>
		const float kDotSpacing = 20;

		/// <summary>
		/// Page index of the title screen. A page's dot lives at _dots[page + 1].
		/// </summary>
		const int kTitleIndex = -1;

		[Header("Anchors")]
		[SerializeField] tk2dCameraAnchor _anchorRight;
		[SerializeField] tk2dCameraAnchor _anchorLower;
		[SerializeField] tk2dCameraAnchor _anchorMiddleLeft;
		[SerializeField] tk2dCameraAnchor _anchorMiddleRight;

		[Header("Components")]
		[SerializeField] tk2dButton _buttonMenu;
		[SerializeField] ComponentArrowButton _buttonNext;
		[SerializeField] ComponentArrowButton _buttonPrev;
		[SerializeField] ComponentLevelTooltip _spriteTooltip;
		[SerializeField] Animation _animationTitle;
		[SerializeField] tk2dSprite _spriteControllerMenu;

		[Header("Prefabs")]
		[SerializeField] ComponentLevelSelected _prefabLevelSelected;
		[SerializeField] ComponentLevelNext _prefabLevelNext;
		[SerializeField] tk2dSprite _prefabPageDot;

		/// <summary>
		/// One dot per page including the title page; dot 0 belongs to the title.
		/// </summary>
		tk2dSprite[] _dots;
		/// <summary>
		/// Collider of the tooltip's play button. A press that starts on it does not drag the
		/// pages.
		/// </summary>
		BoxCollider _colliderPlay;

		Transform _containerLevelSets;
		Camera _cameraLevels;
		SurfaceReflectionFX _reflection;
		Tesseract _tesseract;
		TesseractStars _stars;
		Animation _animationTransition;

		/// <summary>
		/// Filled in RoutineLoadScene once the scene has loaded. UpdateDots and
		/// UpdateLevelSetTransitions index it by page.
		/// </summary>
		ComponentLevelSet[] _levelSets;
		ComponentLevelSelected _selectHighlight;
		ComponentLevelNext _nextHighlight;
		VHSNoiseFX _noise;

		/// <summary>
		/// Kept so a press can stop the glitch loop and a release can restart it.
		/// </summary>
		Coroutine _routineGlitch;

		/// <summary>
		/// Current page, where -1 is the title. RoutineLoadScene sets it to -2 so the first
		/// MoveToPage counts as a change and picks the music.
		/// </summary>
		int _setIndex;
		float _setScroll;
		/// <summary>
		/// 1 when nothing is selected and tweened to 0 while a level is selected. It scales
		/// page-dot alpha, and first play starts at 0 so the dots are hidden.
		/// </summary>
		float _selectedFade;
		ComponentLevel _selected;
		/// <summary>
		/// True while the first level is not completed and not all levels are unlocked. In that
		/// state any click or confirm goes straight into the first level.
		/// </summary>
		bool _firstTimePlay;
		bool _mouseDown;
		bool _mouseHit;
		/// <summary>
		/// Blocks paging, input and the random glitch. It is held during the intro, the unlock
		/// sequence and page tweens that change page.
		/// </summary>
		bool _locked;
		bool _blockInput;
		/// <summary>
		/// Set by RoutinePlayLevel so that any later call returns at once and a level is entered
		/// only once.
		/// </summary>
		bool _levelSelected;
		bool _enteringLevel;

		/// <summary>
		/// Drag positions in level-camera space, captured every held frame and sampled on release
		/// to detect a flick.
		/// </summary>
		InputBuffer _mouseBuffer;
		Vector2 _mouseLast;
		/// <summary>
		/// Total pointer travel in main-camera world space since the press, used to tell a click
		/// from a drag.
		/// </summary>
		float _mouseDelta;

		/// <summary>
		/// Exposed as a property so DOTween can tween it. Equal values are skipped; any other value
		/// redraws the dots.
		/// </summary>
		public float selectedFade
		{
			get { return _selectedFade; }
			set
			{
				if (value == _selectedFade) return;
				_selectedFade = value;

				UpdateDots();
			}
		}

		/// <summary>
		/// The setter passes the old value on, so UpdateLevelSetTransitions can tell scroll
		/// direction and speed for the noise effect.
		/// </summary>
		public float levelSetScroll
		{
			get { return _setScroll; }
			set
			{
				if (value == _setScroll) return;

				var last = _setScroll;

				_setScroll = value;
				UpdateLevelSetTransitions(last);
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			// For first play, _selectedFade starts at 0 so the dots start invisible.
			_firstTimePlay = !Singleton<PlayerController>.instance.HasCompleted(Singleton<DataController>.instance.GetFirstLevel()) && !Singleton<OptionsController>.instance.AllLevelsUnlocked;
			_locked = true;
			_setScroll = 0;
			_selectedFade = _firstTimePlay ? 0 : 1;
			_mouseBuffer = new InputBuffer(8);
			_anchorRight.AnchorCamera = Camera.main;
			_anchorLower.AnchorCamera = Camera.main;
			_anchorMiddleLeft.AnchorCamera = Camera.main;
			_anchorMiddleRight.AnchorCamera = Camera.main;
			_buttonMenu.viewCamera = Camera.main;
			_buttonNext.viewCamera = Camera.main;
			_buttonPrev.viewCamera = Camera.main;

			_buttonMenu.ButtonPressedEvent += HandleBackPressed;
			_buttonNext.ButtonPressedEvent += HandleNextPressed;
			_buttonPrev.ButtonPressedEvent += HandlePrevPressed;
			_buttonPrev.Setup();
			_buttonNext.Setup();

			_selectHighlight = Instantiate(_prefabLevelSelected);
			_selectHighlight.transform.parent = transform;
			_selectHighlight.Setup();

			_nextHighlight = Instantiate(_prefabLevelNext);
			_nextHighlight.transform.parent = transform;
			_nextHighlight.gameObject.SetActive(false);

			// One dot per level set plus one for the title. For example, 4 sets give 5 dots spread
			// from -40 to 40.
			var i = 0;
			var l = Singleton<DataController>.instance.levelSets.Length+1;
			var offsetX = -((l-1)*kDotSpacing)*0.5f;
			_dots = new tk2dSprite[l];
			for (; i < l; i++)
			{
				var dot = Instantiate(_prefabPageDot);
				dot.transform.parent = _anchorLower.transform;
				dot.transform.localPosition = new Vector3(offsetX + i*kDotSpacing, 0, 0);

				// The first dot stands for the title page and gets its own sprite.
				if (i == 0)
				{
					dot.SetSprite("pageDotHome");
				}
				
				_dots[i] = dot;
			}

			_noise = FindObjectOfType<VHSNoiseFX>();

			ApplicationController.EventGameOverlay += HandleEventGameOverlay;

			// Applies the current input device at once, so only one of the menu button or the
			// controller menu sprite is shown.
			OnDeviceChanged(Singleton<UIInputController>.instance);
		}

		/// <summary>
		/// Back is ignored while a fade overlay is up.
		/// </summary>
		public override void OnBack(UIInputController sender)
		{
			if (_controller.IsOverlayOpen<OverlayFade>()) return;

			HandleBackPressed(null);
		}
		
		/// <summary>
		/// On first play the coroutine is started by name so HandleBackPressed can stop it by name.
		/// </summary>
		public override void OnConfirm(UIInputController sender)
		{
			if (state != ViewState.Active ||
			    _controller.IsOverlayOpen<OverlayFade>() || 
			    _enteringLevel)
			{
				return;
			}

			if (_firstTimePlay)
			{
				StartCoroutine("RoutineFirstPlay");
			}
			else
			{
				HandlePlayPressed(null);
			}
		}

		/// <summary>
		/// Picks the level set to open on from the show data, then hands off to RoutineLoadScene.
		/// </summary>
		protected override void OnShowStart(object data)
		{
			Camera.main.clearFlags = CameraClearFlags.Depth;
			Camera.main.backgroundColor = new Color(0, 0, 0, 1);

			var resultsData = (data as ResultsVO);
			LevelSetVO targetSet = null;
			LevelVO levelData = null;
			bool justUnlocked = false;

			// A string payload opens on the second data set (levelSets[1]) and marks it as just
			// unlocked.
			if (data is string)
			{
				targetSet = Singleton<DataController>.instance.levelSets[1];
				justUnlocked = true;
			}
			else if (resultsData != null)
			{
				justUnlocked = resultsData.setCompleted;
				levelData = resultsData.level;

				// After a level, a newly unlocked set is shown; otherwise the set of the level
				// just played is shown.
				if (resultsData.unlocked is LevelSetVO)
				{
					targetSet = resultsData.unlocked as LevelSetVO;
				}
				else
				{
					targetSet = Singleton<DataController>.instance.GetLevelSetForID(levelData.levelSetId);
				}
			}
			else
			{
				// A LevelVO payload opens on its set. Null or other data opens on the set of the
				// player's next level.
				levelData = (data != null && data is LevelVO) ? (data as LevelVO) : Singleton<PlayerController>.instance.GetNextLevelToPlay();
				targetSet = levelData != null ? Singleton<DataController>.instance.GetLevelSetForID(levelData.levelSetId) : null;
			}

			// Falls back to the first set when no set was found.
			if (targetSet == null)
			{
				targetSet = Singleton<DataController>.instance.levelSets[0];
			}

			StartCoroutine(RoutineLoadScene(targetSet, justUnlocked, resultsData));
		}

		/// <summary>
		/// The scene objects can only be found after the additive load finishes and the scene is
		/// made active, which is why every GameObject.Find comes after the yield.
		/// </summary>
		IEnumerator RoutineLoadScene(LevelSetVO targetSet, bool unlocked, ResultsVO result) 
		{
			Resources.UnloadUnusedAssets();
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("SceneLevels", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("SceneLevels"));

			_containerLevelSets = GameObject.Find("ContainerLevelSets").transform;
			_cameraLevels = GameObject.Find("CameraLevels").GetComponent<Camera>();
			_tesseract = GameObject.Find("Tesseract").GetComponent<Tesseract>();
			_stars = GameObject.Find("TesseractStars").GetComponent<TesseractStars>();
			_animationTransition = GameObject.Find("RootContainer").GetComponent<Animation>();
			_tesseract.transform.LookAt(_cameraLevels.transform);


			_reflection = FindObjectOfType<SurfaceReflectionFX>();
			_reflection.Setup(_cameraLevels, new Color32(0, 17, 63, 255), true);


			_spriteTooltip.Setup(_firstTimePlay);
			_spriteTooltip.buttonPlay.ButtonPressedEvent += HandlePlayPressed;
			_colliderPlay = _spriteTooltip.buttonPlay.GetComponent<BoxCollider>();

			// The "next" marker is only placed for a non-bonus level that is not yet completed.
			var nextLevel = Singleton<PlayerController>.instance.GetNextLevelToPlay();
			if (nextLevel != null)
			{
				if (nextLevel.isBonus || Singleton<PlayerController>.instance.HasCompleted(nextLevel))
				{
					nextLevel = null;
				}
			}

			var i = 0;
			var l = Singleton<DataController>.instance.levelSets.Length;
			_levelSets = new ComponentLevelSet[l];
			_setIndex = -2;
			// Stays on the title page unless the target set is found, and it always stays there on
			// first play.
			var startIndex = kTitleIndex;

			for (; i < l; i++)
			{
				var levelSet = Singleton<DataController>.instance.levelSets[i];
				var component = UtilsGeneric.InstantiateFromResource<ComponentLevelSet>(levelSet.prefab, _containerLevelSets, true);
				component.transform.localPosition = GameDefs.vectorZero;
				component.Setup(levelSet, nextLevel);
				_levelSets[i] = component;

				// The marker goes under the first set that holds the level. nextLevel is then
				// cleared so later sets skip the lookup.
				if (nextLevel != null)
				{
					var location = component.GetLevel(nextLevel);
					if (location != null)
					{
						var next = _nextHighlight;
						next.transform.SetParent(location.transform, false);
						next.transform.localPosition = GameDefs.vectorZero;
						next.transform.localRotation = Quaternion.identity;
						next.transform.localScale = GameDefs.vectorOne*0.85f;
						next.gameObject.SetActive(true);
						next.Setup(Singleton<DataController>.instance.GetThemeForName(levelSet.theme));

						nextLevel = null;
					}
				}

				if (levelSet == targetSet && !_firstTimePlay)
				{
					startIndex = i;
				}
			}

			_noise.Setup();
			// Puts the noise camera above the level cameras while this view is open;
			// OnHideComplete puts it back to 2.
			_noise.noiseCamera.depth = 4;
			_noise.AddRenderCamera(_cameraLevels);
			_noise.AddRenderCamera(Camera.main);

			_routineGlitch = StartCoroutine(RoutineGlitch());
			SetupSelectables(null);

			Singleton<AnalyticsController>.instance.TrackScreen("LevelSelect");

			// Waits one frame before unlocking and reporting the show as complete.
			yield return null;
			_locked = false;

			OnShowComplete();

			if (unlocked)
			{
				StartCoroutine(RoutineShowUnlocked(startIndex, result != null && result.unlocked is LevelSetVO));
			}
			else
			{
				MoveToPage(startIndex, 0, true, false, 0.3f);

				// Coming from ViewStartup onto the title page plays the intro. Coming from
				// elsewhere plays the out animation, using the "First" variant on the title page.
				// Coming from ViewStartup onto a set page just waits 0.5 s.
				if (startIndex != kTitleIndex || _controller.lastLocation != typeof(ViewStartup))
				{
					if (_controller.lastLocation != typeof(ViewStartup))
					{
						var time = UtilsAnimation.PlayForwards(_animationTransition, startIndex >= 0 ? "AnimationLevelOut" : "AnimationLevelOutFirst");
						yield return new WaitForSeconds(time);
					}
					else
					{
						yield return new WaitForSeconds(0.5f);
					}

					Ready();
				}
				else
				{
					StartCoroutine(RoutineShowIntro());
				}
			}
		}

		/// <summary>
		/// Ends every show path: unlocks input, asks the data provider to authenticate and starts
		/// the tesseract music.
		/// </summary>
		void Ready()
		{
			_locked = false;

			ApplicationController.dataProvider.Authenticate(false);

			Singleton<MusicController>.instance.StartTesseract();
		}

		/// <summary>
		/// Starts zoomed out (size 15, angles 15 and 3.5) and tweens over 2 s to 8.5, 8.5 and 1.5.
		/// These are the values UpdateLevelSetTransitions gives on the title page, where titleDist
		/// is 0.
		/// </summary>
		IEnumerator RoutineShowIntro()
		{
			_locked = true;

			UtilsAnimation.SampleAndHold(_animationTitle, "AnimationTitleIn", 0);

			const float kDuration = 2.0f;
			_tesseract.viewingAngle = 15;
			_stars.viewingAngle = 3.5f;
			_cameraLevels.orthographicSize = 15;
			DOTween.To(() => _cameraLevels.orthographicSize, x => _cameraLevels.orthographicSize = x, 8.5f, kDuration)
				.SetEase(Ease.OutQuad);
			DOTween.To(() => _tesseract.viewingAngle, x => _tesseract.viewingAngle = x, 8.5f, kDuration)
				.SetEase(Ease.OutQuad);
			DOTween.To(() => _stars.viewingAngle, x => _stars.viewingAngle = x, 1.5f, kDuration)
				.SetEase(Ease.OutQuad);

			UtilsAnimation.PlayForwards(_animationTitle, "AnimationTitleIn");

			Singleton<AudioController>.instance.Play("logoText", "Startup", 0.3f);

			yield return new WaitForSeconds(kDuration);

			Singleton<AudioController>.instance.Play("logoGlitch1", "Startup");
			_noise.ToggleGlitchActive(true, Random.Range(4, 10), false);

			Ready();
		}

		/// <summary>
		/// When a whole set was unlocked, setIndex is the new set, so the sequence opens on the
		/// previous set, animates its bonus levels and then slides on. Otherwise it stays on
		/// setIndex. If moveToIndex is below -1, MoveToPage ignores it; below 0, the sequence goes
		/// straight to Ready.
		/// </summary>
		IEnumerator RoutineShowUnlocked(int setIndex, bool setUnlocked)
		{
			var moveToIndex = setUnlocked ? setIndex - 1 : setIndex;
			MoveToPage(moveToIndex, 0, true, false, 0.3f);

			_locked = true;

			if (moveToIndex >= 0)
			{
				var set = _levelSets[moveToIndex];
				var i = 0;
				var l = set.levels.Length;

				// Hides the number label of each bonus level so FadeInText can reveal it during
				// the unlock effect.
				while(i < l)
				{
					var level = set.levels[i];
					if (level.vo.isBonus)
					{
						var label = level.transform.FindChild("TextNumber").GetComponent<tk2dTextMesh>();
						label.color = label.color.SetAlpha(0);
						label.Commit();
					}

					i++;
				}

				var time = UtilsAnimation.PlayForwards(_animationTransition, "AnimationLevelOut");
				yield return new WaitForSeconds(time + 0.3f);
				Singleton<AudioController>.instance.Play("setComplete", "Level Select");

				i = 0;
				while(i < l)
				{
					var level = set.levels[i];
					if (level.vo.isBonus)
					{
						// Animate the level unlocking
						var testchamber = UtilsGeneric.InstantiateFromResource<Animation>(ResourceDefs.kPrefabsGameDisplay + "PrefabCharacterStart", level.transform, false);
						testchamber.transform.Find("BaseLight").gameObject.SetActive(false);
						testchamber.transform.Find("ActivationEffect/Particle System Streaks").gameObject.layer = LayerMask.NameToLayer("GameParticles");
						testchamber.transform.localPosition = new Vector3(0, -0.65f, 0);
						testchamber.Play();
						level.FadeInText();

						// Each effect is destroyed after 2 s, matching the wait that follows.
						Destroy(testchamber.gameObject, 2);
					}

					i++;
				}

				yield return new WaitForSeconds(2);

				if (setUnlocked)
				{
					Singleton<AudioController>.instance.Play("nextLevelSet", "Level Select");
					// A slower 1 s tween, not forced, so HandleMoveComplete unlocks input when it
					// arrives.
					MoveToPage(setIndex, 1, false, false, 1.0f);
					yield return new WaitForSeconds(1);
				}
			}

			Ready();
		}

		/// <summary>
		/// Loops every 3.5 to 7 s for as long as it is not stopped, and glitches only while
		/// unlocked. The integer Random.Range(4, 10) gives 4 to 9.
		/// </summary>
		IEnumerator RoutineGlitch()
		{
			while (true)
			{
				yield return new WaitForSeconds(Random.Range(3.5f, 7));

				if (!_locked)
				{
					var time = Random.Range(4, 10);

					Singleton<AudioController>.instance.PlayRandom("Level Select Glitches");
					_noise.ToggleGlitchActive(true, time, false);
				}
			}
		}

		/// <summary>
		/// Stops the music, starts unloading the levels scene and finishes the hide at once.
		/// </summary>
		protected override void OnHideStart()
		{
			Singleton<MusicController>.instance.StopTesseract();
			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("SceneLevels");

			OnHideComplete();
		}

		/// <summary>
		/// Undoes the show and create setup: detaches the noise cameras, restores its depth,
		/// unsubscribes from the overlay event and restores solid camera clearing.
		/// </summary>
		protected override void OnHideComplete()
		{
			_noise.RemoveAll();
			_noise.noiseCamera.depth = 2;

			ApplicationController.EventGameOverlay -= HandleEventGameOverlay;

			Camera.main.clearFlags = CameraClearFlags.SolidColor;

			base.OnHideComplete();
		}

		/// <summary>
		/// Up and Right step forward, Down and Left step back; nothing happens on the title page.
		/// With no selection it picks the player's next level in the set, or else the first or last
		/// level. With a selection it steps and wraps within 0..max, where max is the next
		/// non-bonus level, so stepping cannot pass it. For example, with the next level at index 3
		/// and index 3 selected, +1 gives 4, which is above 3, so it wraps to 0. A locked target
		/// clears the selection.
		/// </summary>
		public override void OnSelectionChanged(UIInputController sender, SelectDirection direction)
		{
			if (state != ViewState.Active || _controller.IsOverlayOpen<OverlayFade>()) return;

			var mod = (direction == SelectDirection.Up || direction == SelectDirection.Right) ? 1 : -1;

			if (_setIndex > kTitleIndex)
			{
				var set = _levelSets[_setIndex];
				ComponentLevel target = null;
				var len = set.levels.Length;
				var nextLevel = Singleton<PlayerController>.instance.GetNextLevelToPlay(set.vo);

				if (_selected == null)
				{
					var def = mod == 1 ? set.levels[0] : set.levels[len - 1];
					target = nextLevel == null ? def : set.GetLevel(nextLevel);
				}
				else
				{
					var targetIndex = System.Array.IndexOf(set.levels, _selected) + mod;
					var max = nextLevel != null && !nextLevel.isBonus ? System.Array.IndexOf(set.levels, set.GetLevel(nextLevel)) : len - 1;

					if (targetIndex > max)
					{
						targetIndex = 0;
					}
					else if (targetIndex < 0)
					{
						targetIndex = max;
					}

					target = set.levels[targetIndex];
				}

				if (target != null && Singleton<PlayerController>.instance.IsUnlocked(target.vo))
				{
					SetSelected(target, true);
				}
				else
				{
					SetSelected(null, true);
				}
			}
		}

		/// <summary>
		/// Input is read only when nothing is locked, fading, blocked or entering a level. The
		/// reflection still updates every frame.
		/// </summary>
		protected override void OnViewUpdate()
		{
			if (!_locked && !_controller.IsOverlayOpen<OverlayFade>() && !_blockInput && !_enteringLevel)
			{
				if (_firstTimePlay)
				{
					// Only care about a mouse up. Don't let people off without confirming.
					if (Input.GetMouseButtonUp(0))
					{
						OnConfirm(null);
					}
				}
				else if (Input.GetMouseButton(0))
				{
					// Touch takes priority over the mouse. The position is scaled by the noise
					// effect's rescale before both cameras convert it.
					var screenPos = (Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition) * VHSNoiseFX.rescale;

					var levelsPoint = _cameraLevels.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, -_cameraLevels.transform.position.z));
					var worldPoint = Camera.main.ScreenToWorldPoint(screenPos);

					// First frame of a press: stops any scroll tween (id this) and the glitch
					// loop, resets the drag tracking and records whether the press began on the
					// play button.
					if (!_mouseDown)
					{
						DOTween.Kill(this);

						StopCoroutine(_routineGlitch);

						_mouseDown = true;
						_mouseBuffer.Clear();

						_mouseLast = worldPoint;
						_mouseDelta = 0;

						RaycastHit hit;
						_mouseHit = _colliderPlay.Raycast(Camera.main.ScreenPointToRay(screenPos), out hit, float.MaxValue);
					}

					if (!_mouseHit)
					{
						_mouseBuffer.Capture(levelsPoint);

						var dx = _mouseBuffer.last.x - _mouseBuffer.current.x;
						var dy = _mouseBuffer.last.y - _mouseBuffer.current.y;

						// Only mostly-horizontal movement scrolls. It is clamped to ±1.1 per frame
						// and kept within one page of the current one. For example, on page 2 the
						// scroll stays in [11, 33]; on the title page it stays in [-11, 0].
						if (Mathf.Abs(dx) > Mathf.Abs(dy))
						{
							dx = Mathf.Clamp(dx, -kMaxSwipeDelta, kMaxSwipeDelta);

							var left = Mathf.Max(-1, _setIndex - 1) * kPageWidth;
							var right = Mathf.Min(_levelSets.Length - 1, _setIndex + 1) * kPageWidth;

							levelSetScroll = Mathf.Clamp(levelSetScroll + dx, left, right);
						}

						_mouseDelta += Vector2.Distance(worldPoint, _mouseLast);
						_mouseLast = worldPoint;

						// A drag that travels more than 25 units clears the selection.
						if (_mouseDelta > 25)
						{
							SetSelected(null);
						}
					}

				}
				else if (_mouseDown)
				{
					HandleMouseUp();
				}
				else if (Singleton<UIInputController>.instance.actions.timeForward.WasReleased)
				{
					HandleNextPressed(null);
				}
				else if (Singleton<UIInputController>.instance.actions.timeBackwards.WasReleased)
				{
					HandlePrevPressed(null);
				}
			}

			_reflection.ForceUpdate();
		}

		public override void OnDeviceChanged(UIInputController sender)
		{
			base.OnDeviceChanged(sender);

			_buttonMenu.gameObject.SetActive(sender.activeInputSource != InputSource.Controller);
			_spriteControllerMenu.gameObject.SetActive(sender.activeInputSource == InputSource.Controller);
		}

		/// <summary>
		/// Chooses the page to settle on and whether the release was a click. result is the nearest
		/// page and offset is the fraction of a page dragged (0 on the title). For example, with
		/// _setIndex 2 and scroll 28, 28/11 = 2.55 rounds to 3, so dir is 1 and offset is 0.55.
		/// </summary>
		void HandleMouseUp()
		{
			int dir;

			// Check where we are based on the sample of inputs.
			var result = Mathf.RoundToInt(levelSetScroll / kPageWidth);
			var offset = _setIndex < 0 ? 0 : levelSetScroll / kPageWidth - _setIndex;

			// Still nearest the current page: a sampled dx above 1 with offset ≤ 0 goes back a
			// page, and below -1 with offset ≥ 0 goes forward.
			if (result == _setIndex)
			{
				var dx = _mouseBuffer.SampleX(4);
				var dy = _mouseBuffer.SampleY(4);

				if (Mathf.Abs(dx) > Mathf.Abs(dy))
				{
					if (dx > kPageSwipeDelta && offset <= 0)
					{
						dir = -1;
					}
					else if (dx < -kPageSwipeDelta && offset >= 0)
					{
						dir = 1;
					}
					else
					{
						dir = 0;
					}
				}
				else
				{
					dir = 0;
				}
			}
			else
			{
				dir = result - _setIndex > 0 ? 1 : result - _setIndex < 0 ? -1 : 0;
			}

			// Keeps the target within the title page and the last set.
			result = Mathf.Clamp(_setIndex + dir, kTitleIndex, _levelSets.Length - 1);

			// A click means the page stays and travel is under 11 units. Clicking the selected
			// level plays it; clicking an unlocked level selects it. A miss on both cameras clears
			// the selection, so taps on UI keep it.
			if (result == _setIndex && _mouseDelta < kClickDelta)
			{
				var screenPosition = Camera.main.WorldToScreenPoint(_mouseLast);
				var levelsRay = _cameraLevels.ScreenPointToRay(screenPosition);
				var mainRay = Camera.main.ScreenPointToRay(screenPosition);

				RaycastHit hit;

				if (Physics.Raycast(levelsRay, out hit))
				{
					var selectable = hit.transform.GetComponentInParent<ComponentLevel>();
					if (selectable != null)
					{
						if (selectable == _selected)
						{
							HandlePlayPressed(null);
						}
						else // click on the sphere
						{
							if (Singleton<PlayerController>.instance.IsUnlocked(selectable.vo))
							{
								SetSelected(selectable);
							}
						}
					}
				}
				else
				{
					var hit2 = Physics.Raycast(mainRay) ;
					if (!hit2)
					{
						SetSelected(null);
					}
				}
			}
			else // deselect and swipe
			{
				// Any swipe clears the selection. The page sound plays only when the page changes
				// and the drag covered less than 0.7 of a page.
				SetSelected(null);

				var isSwapping = result != _setIndex && Mathf.Abs(offset) < 0.7f;

				if (dir == 1 && isSwapping)
				{
					Singleton<AudioController>.instance.Play("nextLevelSet", "Level Select");
				}
				else if (dir == -1 && isSwapping)
				{
					Singleton<AudioController>.instance.Play("prevLevelSet", "Level Select");
				}
			}

			// Always called, so a short drag tweens back to the current page.
			MoveToPage(result, dir, false, true, 0.3f);
			_routineGlitch = StartCoroutine(RoutineGlitch());

			_mouseBuffer.Clear();
			_mouseDown = false;
			_mouseHit = false;
		}

		/// <summary>
		/// Ignores indexes outside -1..last set. Music switches to the logo track on entering the
		/// title page and to the level-select track on leaving it.
		/// </summary>
		void MoveToPage(int index, int dir, bool force = false, bool swipe = false, float time = 0.3f)
		{
			if (index < kTitleIndex || index >= _levelSets.Length) return;

			if (index < 0 && index != _setIndex)
			{
				Singleton<MusicController>.instance.Play("musicLogo", 1, 1, 0, 0.7f);
			}
			else if (index >= 0 && _setIndex < 0)
			{
				Singleton<MusicController>.instance.Play("musicLevelSelect", 1, 1, 0, 1);
			}

			var changing = _setIndex != index;
			_setIndex = index;

			var theme = Singleton<DataController>.instance.GetThemeForName(_setIndex < 0 ? ThemeName.Home : _levelSets[_setIndex].vo.theme);
			if (force)
			{
				// The explicit call covers the case where the setter skipped an equal value.
				// Passing the current scroll as last gives a delta of 0, so the noise is turned
				// off.
				levelSetScroll = _setIndex*kPageWidth;
				UpdateLevelSetTransitions(levelSetScroll);

				if (_setIndex > kTitleIndex)
				{
					_spriteTooltip.SetTheme(theme);
				}

				_spriteControllerMenu.color = theme.colorLevelSelect.SetAlpha(1);
				_locked = false;
			}
			else
			{
				// Input stays locked only when the page really changes; HandleMoveComplete clears
				// it.
				_locked = changing;

				var target = _setIndex*kPageWidth;
				DOTween.Kill(_spriteControllerMenu);
				DOTween.To(
						() => _spriteControllerMenu.color,
						x => _spriteControllerMenu.color = x, theme.colorLevelSelect, 0.25f).SetEase(Ease.InOutSine).SetId(_spriteControllerMenu);

				// Killing by id this leaves only one scroll tween running.
				DOTween.Kill(this);
				DOTween.To(() => levelSetScroll, x => levelSetScroll = x, target, time)
					.SetEase(swipe ? Ease.InOutSine : Ease.InSine)
					.SetId(this)
					.OnComplete(HandleMoveComplete);
			}

			// Prev and next buttons are hidden on first play, on mobile and at either end.
			_buttonPrev.Toggle(_setIndex >= 0 && !_firstTimePlay && ApplicationController.platform != Platform.Mobile, theme.colorLevelSelect);
			_buttonNext.Toggle(_setIndex < Singleton<DataController>.instance.levelSets.Length - 1 && !_firstTimePlay && ApplicationController.platform != Platform.Mobile, theme.colorLevelSelect);
		}

		/// <summary>
		/// Does nothing if the level is already selected. A fresh selection places the highlight,
		/// shows the tooltip and tweens selectedFade to 0 in 0.15 s. A change moves the highlight
		/// and tooltip. Clearing hides both and fades the dots back to 1 over 0.3 s after a 0.15 s
		/// delay. fast, used by controller navigation, changes the animation flags.
		/// </summary>
		void SetSelected(ComponentLevel level, bool fast = false)
		{
			if (level == _selected) return;

			var previous = _selected;
			_selected = level;

			if (previous != null)
			{
				previous.ToggleSelected(false, !fast || _selected == null, fast);
			}

			if (_selected != null)
			{
				var text = _selected.vo.trackedId.ToString();

				_selected.ToggleSelected(true, !fast && previous != null, fast && previous != null);

				_spriteTooltip.gameObject.SetActive(true);

				if (previous == null)
				{
					DOTween.Kill(_spriteTooltip);

					_selectHighlight.transform.position = _selected.transform.position;
					_selectHighlight.Show(true, false);

					_spriteTooltip.Show(text);
					DOTween.To(() => selectedFade, x => selectedFade = x, 0, 0.15f)
						.SetEase(Ease.OutSine)
						.SetId(_spriteTooltip);
				}
				else
				{
					_selectHighlight.MoveTo(_selected.transform.position, fast);
					_spriteTooltip.MoveTo(text, fast);
				}
			}
			else if (previous != null)
			{
				DOTween.Kill(_spriteTooltip);

				_selectHighlight.Hide();

				_spriteTooltip.Hide(false);
				DOTween.To(() => selectedFade, x => selectedFade = x, 1, 0.3f)
					.SetEase(Ease.InSine)
					.SetId(_spriteTooltip)
					.SetDelay(0.15f);
			}
		}

		/// <summary>
		/// levelDist is the scroll in pages, clamped to [-1, last set]. Each set gets weight 1 - |i
		/// - levelDist|: with scroll 16.5, levelDist is 1.5, so sets 1 and 2 get 0.5 and set 0 gets
		/// -0.5.
		/// </summary>
		void UpdateLevelSetTransitions(float last)
		{
			int i = 0;
			var l = _levelSets.Length;
			var levelDist = Mathf.Clamp(_setScroll / kPageWidth, kTitleIndex, l - 1);

			UpdateDots();

			for (; i < l; i++)
			{
				var v = 1 - Mathf.Abs(i - levelDist);
				_levelSets[i].SetTransition(v);
			}

			// titleDist is the distance from the title page. Lerp clamps it, so from page 0 onward
			// the camera stays at size 10 and height 5.
			var titleDist = Mathf.Abs(kTitleIndex - levelDist);
			_tesseract.viewingAngle = Mathf.Lerp(8.5f, 10, titleDist);
			_stars.viewingAngle = Mathf.Lerp(1.5f, 3.5f, titleDist);
			_cameraLevels.orthographicSize = Mathf.Lerp(8.5f, 10, titleDist);
			_animationTitle.gameObject.SetActive(titleDist < 1);
			UtilsAnimation.SampleAndHold(_animationTitle, "AnimationTitle", 1 - titleDist);

			var position = _cameraLevels.transform.localPosition;
			position.y = Mathf.Lerp(8.3f, 5f, titleDist);
			_cameraLevels.transform.localPosition = position;

			_tesseract.rotationYW = kTesseractSpinAmount*levelDist;
			_tesseract.rotationZW = kTesseractSpinAmount*levelDist;
			_tesseract.rotationZX = kTesseractSpinAmount*levelDist;

			_stars.rotationYW = 50*levelDist;
			_stars.rotationZW = 30*levelDist;
			_stars.rotationZX = 45*levelDist;
			_stars.rotationXW = 25*levelDist;

			// Noise runs only while the scroll decreased by more than 0.01 in this update, at 1.2
			// × speed. For example, a delta of -0.5 gives a speed of 0.6.
			var setScrollDelta = _setScroll - last;
			_noise.ToggleNoiseActive(setScrollDelta < -0.01f);
			_noise.scrollSpeed = setScrollDelta < -0.01f ? Mathf.Abs(setScrollDelta)*1.2f : 0;
			_noise.offset = 20;
			_noise.uvScale = 0.25f;
			_noise.shake = 0.01f;
		}

		/// <summary>
		/// Loops from the title page (-1), so dot index is i + 1. Dots blend from 0.25 × fade white
		/// to the set's theme colour (white on the title page) by the same weight the sets use;
		/// Color.Lerp clamps negative weights to inactive.
		/// </summary>
		void UpdateDots()
		{
			int i = kTitleIndex;
			var l = _levelSets.Length;
			var levelDist = Mathf.Clamp(_setScroll / kPageWidth, kTitleIndex, l - 1);
			var colorInactive = new Color(1, 1, 1, 0.25f * _selectedFade);

			for (; i < l; i++)
			{
				var v = 1 - Mathf.Abs(i - levelDist);
				var colorActive = new Color(1, 1, 1, _selectedFade);

				if (i > -1)
				{
					var theme = Singleton<DataController>.instance.GetThemeForName(_levelSets[i].vo.theme);

					colorActive = theme.colorLevelSelect.SetAlpha(_selectedFade);
				}

				var dot = _dots[i + 1];
				dot.color = Color.Lerp(colorInactive, colorActive, v);
			}
		}

		/// <summary>
		/// Waits 0.2 s so HandleBackPressed can still cancel it. The level starts only if nothing
		/// locked or faded the screen in the meantime.
		/// </summary>
		IEnumerator RoutineFirstPlay()
		{
			_enteringLevel = true;
			yield return new WaitForSeconds(0.2f);

			if (!_locked && !_controller.IsOverlayOpen<OverlayFade>())
			{
				UtilsAnimation.PlayBackwards(_animationTitle, "AnimationTitle");
				yield return RoutinePlayLevel(Singleton<DataController>.instance.GetFirstLevel(), true);
			}

			_enteringLevel = false;
		}

		/// <summary>
		/// Plays the transition and opens the iris overlay into ViewGameLoad 0.2 s before the
		/// animation ends.
		/// </summary>
		IEnumerator RoutinePlayLevel(LevelVO level, bool firstLevel = false)
		{
			if (_levelSelected) yield break;
			_levelSelected = true;
			_enteringLevel = true;

			Singleton<AudioController>.instance.Play("buttonPlay", "Level Select");

			Singleton<MusicController>.instance.Play(Singleton<DataController>.instance.GetThemeForLevel(level).music, 2, 2, 0.7f, 1);

			var time = UtilsAnimation.PlayForwards(_animationTransition, firstLevel ? "AnimationLevelInFirst" : "AnimationLevelIn");

			_spriteTooltip.Hide(true);
			yield return new WaitForSeconds(time - 0.2f);

			OpenOverlay<OverlayTransitionIris>(TransitionVO.In<ViewGameLoad>(level));
		}

		/// <summary>
		/// Cancels a pending first play and opens the menu with the current set's theme, or null on
		/// the title page.
		/// </summary>
		void HandleBackPressed(tk2dButton source)
		{
			if (state != ViewState.Active) return;

			Singleton<AudioController>.instance.Play("press", "UI");
			StopCoroutine("RoutineFirstPlay");
			_enteringLevel = false;

			var theme = _setIndex > kTitleIndex ? Singleton<DataController>.instance.GetThemeForName(_levelSets[_setIndex].vo.theme) : null;

			OpenOverlay<OverlayMenu>(theme);
		}

		void HandlePlayPressed(tk2dButton source)
		{
			if (_selected == null || state != ViewState.Active || _enteringLevel) return;

			StartCoroutine(RoutinePlayLevel(_selected.vo));
		}

		/// <summary>
		/// The sound plays only if a next page exists, but the selection is cleared and MoveToPage
		/// ignores an out-of-range index either way.
		/// </summary>
		void HandleNextPressed(tk2dButton source)
		{
			if (state != ViewState.Active || _locked) return;

			if (_setIndex + 1 < _levelSets.Length)
			{
				Singleton<AudioController>.instance.Play("nextLevelSet", "Level Select");
			}

			SetSelected(null, false);
			MoveToPage(_setIndex + 1, 1, false, false, 0.5f);
		}

		/// <summary>
		/// Mirrors HandleNextPressed for the previous page, down to the title page.
		/// </summary>
		void HandlePrevPressed(tk2dButton source)
		{
			if (state != ViewState.Active || _locked) return;

			if (_setIndex - 1 >= kTitleIndex)
			{
				Singleton<AudioController>.instance.Play("prevLevelSet", "Level Select");
			}

			SetSelected(null, false);
			MoveToPage(_setIndex - 1, -1, false, false, 0.5f);
		}

		/// <summary>
		/// Runs when a scroll tween finishes: unlocks input, stops the noise and themes the tooltip
		/// for the set it arrived on.
		/// </summary>
		void HandleMoveComplete()
		{
			_locked = false;
			_noise.ToggleNoiseActive(false);

			if (_setIndex > kTitleIndex)
			{
				_spriteTooltip.SetTheme(Singleton<DataController>.instance.GetThemeForName(_levelSets[_setIndex].vo.theme));
			}
		}

		/// <summary>
		/// An overlay opening mid-drag finishes the drag as a release so the pages snap, and the
		/// input axes are reset either way.
		/// </summary>
		void HandleEventGameOverlay(ApplicationController sender, bool active)
		{
			_blockInput = active;

			if (active && _mouseDown) HandleMouseUp();
			Input.ResetInputAxes();
		}
	}
}
