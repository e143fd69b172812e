// Stands in for 2D Toolkit's tk2dButton: a click (mouse down and up) whose screen point hits the button's collider through its camera raises ButtonPressedEvent after the frame's Update.
using System;
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	public Camera viewCamera;
	public float pressedWaitTime;
	public float targetScale = 1f;

	public event ButtonHandlerDelegate ButtonPressedEvent;

	static tk2dButton down;

	static tk2dButton() { EngineHost.AfterUpdate += CheckPress; }

	// Raises ButtonPressedEvent as a click on the button does.
	public void Press() { ButtonPressedEvent?.Invoke(this); }

	// Once a frame, after Update: a click presses a button, when the left button is released over the one it went down on.
	// An error in a handler is logged, as Unity logs a script's exception, and the frame goes on.
	static void CheckPress()
	{
		if (Input.GetMouseButtonDown(0)) down = ButtonUnderPointer();
		if (!Input.GetMouseButtonUp(0)) return;
		var up = ButtonUnderPointer();
		if (up != null && up == down)
		{
			try { up.Press(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		down = null;
	}

	// The nearest enabled button whose collider the pointer ray hits.
	static tk2dButton ButtonUnderPointer()
	{
		tk2dButton nearest = null;
		float best = float.MaxValue;
		foreach (var b in FindObjectsOfType<tk2dButton>())
		{
			// A view camera left unset in a file is a blank child of the button: the scene's camera is used, as tk2d does for an unset one.
			var cam = b.viewCamera != null && b.viewCamera.transform.parent != b.transform ? b.viewCamera : Camera.main;
			if (!b.enabled || !b.gameObject.activeInHierarchy || cam == null) continue;
			var ray = cam.ScreenPointToRay(Input.mousePosition);
			foreach (var c in b.GetComponents<Collider>())
			{
				RaycastHit hit;
				if (c.enabled && c.Raycast(ray, out hit, float.MaxValue) && hit.distance < best) { best = hit.distance; nearest = b; }
			}
		}
		return nearest;
	}
}
