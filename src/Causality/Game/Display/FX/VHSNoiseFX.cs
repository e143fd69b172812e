/*
 * A full-screen VHS-style post effect for Unity. Registered cameras are redirected into a shared
 * render texture, and the camera carrying this component draws that texture back to its own target
 * through a noise or glitch material in OnPostRender. Setup must run first, because it builds the
 * texture and subscribes to resolution changes. After that, ToggleNoiseActive, ToggleParadoxActive
 * and ToggleGlitchActive switch the mode and move the cameras between the texture and the screen.
 * A glitch is a timed coroutine that jitters the material settings and then switches itself off.
 */
using System.Collections;
using System.Collections.Generic;
using Causality.Model;
using UnityEngine;

namespace Causality.Game.Display.FX
{
    public class VHSNoiseFX : MonoBehaviour
    {
        public const float kOffsetMin = 20.0f;
        public const float kOffsetMax = 12.0f;
        public const float kUVMin = 0.25f;
        public const float kUVMax = 0.25f;
        public const float kShakeMin = 0.01f;
        public const float kShakeMax = 0.05f;

        public enum Mode
        {
            Noise,
            Paradox,
            Glitch,
            None
        }

        /// <summary>
        /// Holds the most recently woken component, so the static members below read from that one
        /// object.
        /// </summary>
        static public VHSNoiseFX instance { get; private set; }
        /// <summary>
        /// Returns ApplicationController.renderTextureScale only while an instance exists and an
        /// effect is on; otherwise it returns 1, because the cameras then draw straight to the
        /// screen.
        /// </summary>
        static public float rescale { get { return instance == null ? 1f : instance._active ? ApplicationController.renderTextureScale : 1f; } }

        public Material noiseMaterial;
        public Material glitchMaterial;
        public Material glitchScrubMaterial;

        /// <summary>
        /// True while the registered cameras render into _screenRender and OnPostRender blits the
        /// result.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Scroll position fed to the shader; Update keeps it within the range (-3, 0].
        /// </summary>
        private float _scroll;
        /// <summary>
        /// Cameras to redirect; the two methods below keep it free of duplicates.
        /// </summary>
        private List<Camera> _targets;
        /// <summary>
        /// Owned by this object and rebuilt by SetupRenderer on Setup and on every resolution
        /// change.
        /// </summary>
        private RenderTexture _screenRender;
        /// <summary>
        /// Material used by OnPostRender; the toggles pick it, and the glitch routine writes its
        /// settings.
        /// </summary>
        private Material _activeMaterial;
        private Mode _mode;

        public float uvScale { get; set; }

        public float offset { get; set; }

        public float shake { get; set; }

        public float scrollSpeed { get; set; }

        public Mode mode { get { return _mode; } }

        public Camera noiseCamera { get; private set; }

        public bool EffectActive { get { return _active; } }

        protected void Awake()
        {
            instance = this;
            _active = false;
            // Works on copies of the assigned materials, so the SetVector calls below never alter
            // the shared material assets.
            noiseMaterial = Object.Instantiate(noiseMaterial);
            glitchMaterial = Object.Instantiate(glitchMaterial);
            glitchScrubMaterial = Object.Instantiate(glitchScrubMaterial);
            noiseCamera = GetComponent<Camera>();
            // Example: a 1280 pixel high main camera at display scale 2 gives 1280/2/640 = 1,
            // which the next line turns into 0.25.
            uvScale = Camera.main.pixelHeight/DisplayController.instance.scale/640f;
            uvScale = kUVMax * uvScale;
            scrollSpeed = 0f;
            offset = kOffsetMin;
            _targets = new List<Camera>();
        }

        protected void OnDestroy()
        {
            DisplayController.instance.EventResolutionChanged -= HandleResolutionChanged;
            // The copies made in Awake and the screen texture are this object's own.
            Destroy(noiseMaterial);
            Destroy(glitchMaterial);
            Destroy(glitchScrubMaterial);
            if (_screenRender) Destroy(_screenRender);
        }

        public void AddRenderCamera(Camera cam)
        {
            if (_targets.Contains(cam) == false)
            {
                _targets.Add(cam);
            }
        }

        public void RemoveRenderCamera(Camera cam)
        {
            if (_targets.Contains(cam))
            {
                _targets.Remove(cam);
            }
        }

        public void RemoveAll()
        {
            DisplayController.instance.EventResolutionChanged -= HandleResolutionChanged;
            // Cameras go back to the screen before the list is cleared; clearing first would leave
            // them drawing into the texture.
            SetupRenderStack(null);
            _targets.Clear();
            _active = false;
            _mode = Mode.None;
            StopAllCoroutines();
        }

        public void Setup()
        {
            // Each call adds another subscription to the event.
            DisplayController.instance.EventResolutionChanged += HandleResolutionChanged;
            // Detaches any cameras still aimed at the old texture before SetupRenderer destroys
            // it.
            SetupRenderStack(null);
            _scroll = 0.0f;
            SetupRenderer();
            if (_active) SetupRenderStack(_screenRender);
        }

        public void ToggleGlitchActive(bool isActive, int count=5, bool useScrubMaterial=true)
        {
            // A repeated call with the same state is ignored, so an ongoing glitch routine is not
            // restarted, and turning the glitch off leaves noise or paradox running. A glitch may
            // cover noise, which its caller sets again each frame, but not a paradox, which nothing
            // turns on again once the glitch ends.
            if (isActive == (_mode == Mode.Glitch) || _mode == Mode.Paradox) return;
            _active = isActive;
            _mode = isActive ? Mode.Glitch : Mode.None;
            _activeMaterial = isActive ? (useScrubMaterial ? glitchScrubMaterial : glitchMaterial) : noiseMaterial;
            SetupRenderStack(_active ? _screenRender : null);
            StopAllCoroutines();
            if (_active) StartCoroutine(RoutineGlitch(count));
        }

        public void ToggleNoiseActive(bool isActive)
        {
            if (_active)
            {
                // Runs before the mode check, so the scroll stops even when a glitch or paradox
                // makes the rest of the call a no-op.
                scrollSpeed = 0f;
            }
            if (_mode==Mode.Glitch||_mode==Mode.Paradox) return;
            bool wasActive = _active;
            _active = isActive;
            _mode = _active ? Mode.Noise : Mode.None;
            _activeMaterial = noiseMaterial;
            // Cameras move only when the effect flips on or off; switching between active modes
            // just swaps the mode and material.
            if (wasActive != _active)
            {
                StopAllCoroutines();
                SetupRenderStack(_active ? _screenRender : null);
            }
        }

        public void ToggleParadoxActive(bool isActive)
        {
            // Turning paradox off also ends a running noise effect, since _active and _mode are
            // cleared whatever the current mode is. Example: with noise on,
            // ToggleParadoxActive(true) keeps the cameras on the texture and only changes the mode
            // to Paradox.
            if (_mode == Mode.Glitch) return;
            bool wasActive = _active;
            _active = isActive;
            _mode = _active ? Mode.Paradox : Mode.None;
            _activeMaterial = noiseMaterial;
            if (wasActive != _active)
            {
                StopAllCoroutines();
                SetupRenderStack(_active ? _screenRender : null);
            }
        }

        private void SetupRenderer()
        {
            if (_screenRender)
            {
                _screenRender.DiscardContents();
                _screenRender.Release();
                Destroy(_screenRender);
                _screenRender = null;
            }

            // A scale of zero or less falls back to 1. Example: a 1920x1080 camera at scale 0.5
            // gives a 960x540 texture.
            float renderScale = ApplicationController.renderTextureScale <= 0f ? 1f : ApplicationController.renderTextureScale;
            int width = (int)(noiseCamera.pixelWidth * renderScale);
            int height = (int)(noiseCamera.pixelHeight * renderScale);
            _screenRender = new RenderTexture(width, height, 24);
            // Quality settings use 0 for "no antialiasing", while a render texture needs at least
            // 1 sample.
            _screenRender.antiAliasing = QualitySettings.antiAliasing == 0 ? 1 : QualitySettings.antiAliasing;
            _screenRender.useMipMap = false;
            _screenRender.autoGenerateMips = false;
            _screenRender.filterMode = FilterMode.Bilinear;
            // Repeat lets shifted UVs in the shaders wrap around instead of smearing the edge
            // pixels.
            _screenRender.wrapMode = TextureWrapMode.Repeat;
            _screenRender.MarkRestoreExpected();
            _screenRender.Create();
        }

        protected void Update()
        {
            // Example: at scrollSpeed 1 and 60 fps, the scroll drops by 0.45/60 = 0.0075 each
            // frame; it stays still while scrollSpeed is 0.
            _scroll = _scroll + -0.45f * Time.deltaTime * scrollSpeed;
            // C# remainder keeps the sign, so -3.01 wraps to -0.01.
            if (_scroll < -3f) _scroll = _scroll % 3f;
        }

        protected void OnPostRender()
        {
            // Does nothing unless an effect is on and at least one camera is registered.
            if (_targets.Count == 0 || !_active) return;

            // In glitch mode the settings come only from RoutineGlitch, so they are not
            // overwritten here.
            if (_mode != Mode.Glitch)
            {
                // A Perlin sample taken at a point that moves with the scroll, so the offset
                // wavers smoothly while scrolling and holds steady when the scroll is still.
                float offsetFinal = Mathf.PerlinNoise((_scroll * 15.0f), (_scroll * 5f)) * offset * DisplayController.instance.scale;
                // Adds fresh per-frame jitter of up to shake; shake is 0 until something sets it.
                float scrollY = _scroll + Random.Range(0f, shake);
                float scale = uvScale;
                float lineWidth = 4f * DisplayController.instance.scale;
                _activeMaterial.SetVector(ShaderPropertyDefs.k_Settings, new Vector4(scale, scrollY, offsetFinal, lineWidth));
            }

            // Draws the texture that the redirected cameras rendered onto this camera's current
            // target, through the chosen material.
            Graphics.Blit(_screenRender, RenderTexture.active, _activeMaterial);
        }

        private void SetupRenderStack(RenderTexture target)
        {
            // Adjusts the tk2d scale to the texture size. Example: display scale 2, a 960 pixel
            // wide texture and a 1920 pixel wide camera give 2 × 0.5 = 1; with no target the
            // display scale is used unchanged.
            float scaleOut = target == null ? DisplayController.instance.scale : DisplayController.instance.scale * ((float)target.width / noiseCamera.pixelWidth);
            for (int i = 0, c = _targets.Count; i < c; i++)
            {
                var cam = _targets[i];
                // Only enabled cameras change target, so a disabled camera keeps whatever target
                // it had.
                if (cam != null && cam.enabled==true)
                {
                    var renderCamera = cam.GetComponent<tk2dCamera>();
                    if (renderCamera != null)
                    {
                        renderCamera.CurrentResolutionOverride.scale = scaleOut;
                    }
                    cam.targetTexture = target;
                }
            }
        }

        private IEnumerator RoutineGlitch(int count)
        {
            // The base offset and position are drawn once per glitch, and each step below jitters
            // around them.
            float startOffset = Random.Range(30f, 40f);
            float startX = Random.Range(-1f, 1f);
            float startY = Random.Range(-1f, 1f);
            int c = 0;
            // Stops early if another toggle changes the mode. With a count of zero or less, the
            // end-of-glitch toggle runs inside StartCoroutine itself, before ToggleGlitchActive
            // returns.
            while (_mode == Mode.Glitch && c < count)
            {
                float s_offset = (startOffset + Random.Range(-4f, 4f)) * DisplayController.instance.scale;
                float s_scrollx = startX + Random.Range(-0.01f, kShakeMin);
                float s_scrolly = startY + Random.Range(-0.01f, kShakeMin);
                float s_scale = Random.Range(0.1f, 0.2f);
                // Fills the vector as (scale, x, y, offset), which is a different layout from the
                // noise settings set in OnPostRender.
                _activeMaterial.SetVector(ShaderPropertyDefs.k_Settings, new Vector4(s_scale, s_scrollx, s_scrolly, s_offset));
                // Each step lasts 0.01 to 0.05 seconds, so the default 5 steps take about 0.05 to
                // 0.25 seconds.
                yield return new WaitForSeconds(Random.Range(kShakeMin, kShakeMax));
                c++;
            }
            // The mode is still Glitch here unless the loop was interrupted, so this call gets
            // past its guard and turns everything off. After an interrupted loop it returns at
            // once.
            ToggleGlitchActive(false, 5, true);
        }

        private void HandleResolutionChanged(DisplayController sender)
        {
            // Uses the same formula as Awake.
            uvScale = Camera.main.pixelHeight/DisplayController.instance.scale/640f;
            uvScale = kUVMax * uvScale;
            // Rebuilds the texture at the new size; a running effect's cameras move to it.
            SetupRenderer();
            if (_active) SetupRenderStack(_screenRender);
        }
    }
}
