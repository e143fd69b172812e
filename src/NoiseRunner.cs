/*
 * Drives a VHSNoiseFX on the same object from input: pressing E starts a glitch, releasing it ends
 * one, and otherwise the vertical axis turns noise on and sets its scroll speed.
 */
using UnityEngine;
using Causality.Game.Display.FX;

public class NoiseRunner : MonoBehaviour
{
    VHSNoiseFX _noise;
    public float scrollSpeed;
    public float offset = 20;
    public float UVScale = 0.25f;
    public float shake = 0.01f;

    protected void Start()
    {
        // Needs a VHSNoiseFX on this object; Camera.main is null without a camera tagged
        // MainCamera.
        _noise = GetComponent<VHSNoiseFX>();
        _noise.AddRenderCamera(Camera.main);
        _noise.Setup();
    }

    protected void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            _noise.ToggleGlitchActive(true, 1000000, false);
        }
        else if (Input.GetKeyUp(KeyCode.E))
        {
            _noise.ToggleGlitchActive(false, 5, true);

        }
        else
        {
            // During a glitch the noise settings are left alone; otherwise they are pushed every
            // frame, so inspector edits take effect live.
            if(_noise.mode != VHSNoiseFX.Mode.Glitch)
            {
                _noise.ToggleNoiseActive(Input.GetAxis("Vertical") != 0);
                _noise.scrollSpeed = scrollSpeed * Input.GetAxis("Vertical");
                _noise.offset = offset;
                _noise.uvScale = UVScale;
                _noise.shake = shake;

            }
        }
    }
    
}
