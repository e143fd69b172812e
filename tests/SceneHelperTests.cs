/*
 * These tests check display helpers, effects and utility code. Most of them boot the game with
 * TestGame.Boot, add or open a component, and step frames with HostRunner.Frames so Unity's Update
 * and LateUpdate run before the asserts. Keys are pressed through EngineHost, and a frame has to
 * pass before a component reads them. The colour, math and player-prefs tests call static
 * utilities directly and need no boot. The "Engine" collection keeps xUnit from running these
 * tests in parallel with the other tests that share the one engine host.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Causality.Game;
using Causality.Game.Display.FX;
using Causality.Game.Display.Tools;
using Causality.Host;
using Causality.Model;
using Causality.Model.Data;
using Causality.View;
using UnityEngine;
using Xunit;

namespace Causality.Tests
{
	[Collection("Engine")]
	public class SceneHelperTests
	{
		[Fact]
		public void ScaleToScreenSizesTheFadeOfOverlayFadeToTheScreenOnResolutionChange()
		{
			TestGame.Boot();
			ApplicationController.viewController.OpenOverlay<OverlayFade>(null);
			// One frame gives the opened overlay a chance to start before its fade sprite is
			// looked up.
			HostRunner.Frames(1);
			var fade = Object.FindObjectOfType<OverlayFade>().transform.Find("SpriteFade").GetComponent<tk2dSlicedSprite>();

			DisplayController.instance.UpdateVideoSettings(1600, 900, false, 0, false);
			var dims = DisplayController.instance.mainCameraDimensions;
			// The fade is sized 10 units larger than the main camera on each axis, and it is
			// checked right after the resolution change, with no frame stepped in between.
			Assert.Equal(new Vector2(dims.x + 10, dims.y + 10), fade.dimensions);
		}

		[Fact]
		public void ScreenScalerScalesByScreenHeightOnResolutionChange()
		{
			TestGame.Boot();
			var scaler = new GameObject("UI").AddComponent<tk2dScreenScaler>();
			HostRunner.Frames(1);
			Assert.Equal(Vector3.one, scaler.transform.localScale);

			// Multiplying the height by the display scale cancels that scale out, so the expected
			// 1.5 depends only on the 1152 height.
			DisplayController.instance.UpdateVideoSettings(1600, (int)(1152 * DisplayController.instance.scale), false, 0, false);
			Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), scaler.transform.localScale);
		}

		[Fact]
		public void IrisPushesTheSizesOfOverlayTransitionIrisToItsMaterial()
		{
			TestGame.Boot();
			ApplicationController.viewController.OpenOverlay<OverlayTransitionIris>(TransitionVO.In<ViewLevelSelect>());
			HostRunner.Frames(5);

			// The tween sets the sizes after Update; the iris pushes them to its material on the next frame.
			var iris = Object.FindObjectOfType<Iris>();
			// The sizes are read before the frame that pushes them, so the asserts below show the
			// values reaching the material one frame later.
			float outer = iris.outerSize, inner = iris.innerSize;
			HostRunner.Frames(1);
			var material = iris.GetComponent<MeshRenderer>().material;
			// A positive outer size keeps the equality from passing on two default zeroes.
			Assert.True(outer > 0);
			Assert.Equal(outer, material.GetFloat("_Outer"));
			Assert.Equal(inner, material.GetFloat("_Inner"));
		}

		[Fact]
		public void NoiseRunnerGlitchesWhileEIsHeldAndScrollsNoiseWithTheVerticalAxis()
		{
			TestGame.Boot();
			var runner = GameObject.Find("Noise Camera").AddComponent<NoiseRunner>();
			// The runner's scroll speed should be handed to the noise effect while W is held, as
			// checked below.
			runner.scrollSpeed = 2f;
			var noise = VHSNoiseFX.instance;
			HostRunner.Frames(1);

			// KeyDown only changes input state, so the following frame is what lets NoiseRunner's
			// Update see the key.
			EngineHost.KeyDown(KeyCode.E);
			HostRunner.Frames(1);
			Assert.Equal(VHSNoiseFX.Mode.Glitch, noise.mode);
			EngineHost.KeyUp(KeyCode.E);
			HostRunner.Frames(1);
			Assert.False(noise.EffectActive);

			EngineHost.KeyDown(KeyCode.W);
			HostRunner.Frames(1);
			Assert.Equal(VHSNoiseFX.Mode.Noise, noise.mode);
			Assert.Equal(2f, noise.scrollSpeed);
			EngineHost.KeyUp(KeyCode.W);
			HostRunner.Frames(1);
			Assert.False(noise.EffectActive);
		}

		[Fact]
		public void GlitchStartsOverNoiseButNotAParadoxAndOnlyAGlitchIsEndedByTurningItOff()
		{
			TestGame.Boot();
			var noise = VHSNoiseFX.instance;
			noise.ToggleNoiseActive(true);
			// Turning the glitch off while noise is active leaves the mode at Noise, which is the
			// starting point for the next check.
			noise.ToggleGlitchActive(false);
			Assert.Equal(VHSNoiseFX.Mode.Noise, noise.mode);
			noise.ToggleGlitchActive(true);
			Assert.Equal(VHSNoiseFX.Mode.Glitch, noise.mode);

			// A paradox is not turned on again after a glitch, so a glitch leaves it showing.
			noise.ToggleGlitchActive(false);
			noise.ToggleParadoxActive(true);
			noise.ToggleGlitchActive(true);
			Assert.Equal(VHSNoiseFX.Mode.Paradox, noise.mode);
		}

		[Fact]
		public void NoiseCamerasMoveToTheTextureRebuiltOnResolutionChange()
		{
			TestGame.Boot();
			GameObject.Find("Noise Camera").AddComponent<NoiseRunner>();
			HostRunner.Frames(1);
			EngineHost.KeyDown(KeyCode.E);
			HostRunner.Frames(1);
			// The target texture is captured while the glitch is active, so the cameras are
			// rendering into it.
			var old = Camera.main.targetTexture;
			Assert.NotNull(old);

			DisplayController.instance.UpdateVideoSettings(1600, 900, false, 0, false);
			Assert.NotNull(Camera.main.targetTexture);
			Assert.NotSame(old, Camera.main.targetTexture);
			// E is released so the key-down set above does not remain as input state.
			EngineHost.KeyUp(KeyCode.E);
		}

		[Fact]
		public void CharacterTrailKeepsEachCharactersHalfTurnsAndNoStaleQuads()
		{
			// Two characters face each other over one tile: each half-turns back, walks to its end, and so on.
			TestGame.Boot();
			// A bare GameEngine loads the level XML directly, with no GameDisplay, so the trail
			// effect can be tested against the timeline alone.
			var engine = new GameObject("GameEngine").AddComponent<GameEngine>();
			engine.Load("<level version=\"1.0\" timeslots=\"6\"><floor>0,0,0,0,1,0,0,1,0,0,0,1,0,1,2,0,0,0,0,0,1</floor><elements>" +
				"<element id=\"1\" type=\"1\" position=\"0,0,0\"><state slot=\"0\"><direction>Forward</direction><group>Blue</group></state></element>" +
				"<element id=\"2\" type=\"1\" position=\"2,0,0\"><state slot=\"0\"><direction>Back</direction><group>Orange</group></state></element></elements><connections></connections></level>");
			var timeline = engine.currentTimeline;
			// Each call builds a new CharacterTrailFX and renders the given slots in order into
			// it, so the calls share only the timeline.
			Vector3[] Trail(int characters, params int[] slots)
			{
				var fx = new GameObject("Trail").AddComponent<CharacterTrailFX>();
				fx.alphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
				fx.Setup(timeline.Count, characters);
				foreach (int slot in slots) fx.Render(timeline, timeline.GetSlotAt(slot), 0.5f);
				return fx.GetComponent<MeshFilter>().mesh.vertices.ToArray();
			}
			// The second character's quads start past the first's whole block; drawn back at slot 0, a trail keeps none
			// of the longer trail it drew before.
			var first = Trail(1, timeline.Count - 1);
			// A trail set up for two characters must begin with exactly the vertices of the
			// one-character trail.
			Assert.Equal(first, Trail(2, timeline.Count - 1).Take(first.Length));
			// Rendering the last slot and then slot 0 must leave the same vertices as rendering
			// slot 0 alone.
			Assert.Equal(Trail(1, 0), Trail(1, timeline.Count - 1, 0));
		}

		[Fact]
		public void CapturedParticleSystemTakesTheEditorsResetBeforeSetup()
		{
			TestGame.Boot();
			var go = new GameObject("Particles");
			go.SetActive(false);
			var particles = go.AddComponent<CapturedParticleSystem>();
			// Reset is called while the object is inactive, and activating it afterwards is
			// expected to leave the system set up.
			particles.Reset();
			go.SetActive(true);
			Assert.True(particles.IsSetup);
		}

		[Fact]
		public void CameraAnimationAdapterHandsItsSizeToTheTk2dCamera()
		{
			TestGame.Boot();
			var go = new GameObject("CameraGUI");
			var cam = go.AddComponent<Camera>();
			var adapter = go.AddComponent<tk2dCameraAnimationAdapter>();
			Assert.Equal(go.GetComponent<tk2dCamera>().CameraSettings.orthographicSize, adapter.orthographicSize);

			// An Animation clip drives this field; the adapter hands it to the camera.
			adapter.orthographicSize = 3.5f;
			// One frame lets the adapter copy its field to the tk2dCamera settings and to the
			// Unity camera.
			HostRunner.Frames(1);
			Assert.Equal(3.5f, go.GetComponent<tk2dCamera>().CameraSettings.orthographicSize);
			Assert.Equal(3.5f, cam.orthographicSize);
		}

		[Fact]
		public void ScreenToWorldUndoesWorldToScreenForAMovedPerspectiveCamera()
		{
			TestGame.Boot();
			var cam = new GameObject("Camera").AddComponent<Camera>();
			cam.orthographic = false;
			cam.transform.position = new Vector3(1, 2, -10);
			var p = new Vector3(2, 3, 4);
			var screen = UtilsCamera.WorldToScreen(cam, Matrix4x4.identity, p);
			var back = UtilsCamera.ScreenToWorld(cam, Matrix4x4.identity, screen);
			// The recovered point is passed as the assertion message so a failure shows it.
			Assert.True(Vector3.Distance(p, back) < 1e-3f, back.ToString());
		}

		[Fact]
		public void Color32AddSaturatesInsteadOfWrapping()
		{
			// The channels add as 200+100=300 and 100+200=300, both clamped to 255, then 50+10=60,
			// and 255+1=256 clamped to 255.
			var sum = UtilsColor.Add(new Color32(200, 100, 50, 255), new Color32(100, 200, 10, 1));
			Assert.Equal(new Color32(255, 255, 60, 255), sum);
		}

		[Fact]
		public void RectIntersectionHitsTheNearerSideOfARectOnTheGroundPlane()
		{
			// The level lies in the x-z plane, as LineIntersection reads it: the nearer side is hit.
			var hit = Vector3.zero;
			// The segment runs along x at z 0.5 from -1 to 2, so it first crosses the rect's side
			// at x 0, giving the hit (0, 0, 0.5).
			Assert.True(UtilsMath.RectIntersection(new Vector3(-1, 0, 0.5f), new Vector3(2, 0, 0.5f), new Rect(0, 0, 1, 1), ref hit));
			Assert.True(new Vector3(0, 0, 0.5f) == hit, hit.ToString());
		}

		[Fact]
		public void UtilsPlayerPrefsListsOfFloatsReadBackOnACommaDecimalLocale()
		{
			var culture = CultureInfo.CurrentCulture;
			// German formatting uses a comma as the decimal separator, and the finally block
			// restores the caller's culture for later tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var data = UtilsPlayerPrefs.SerializeList(new List<float> { 1.5f, 2.25f });
				Assert.Equal(new List<float> { 1.5f, 2.25f }, UtilsPlayerPrefs.DeserializeList<float>(data));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
