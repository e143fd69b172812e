using UnityEngine;

/// <summary>
/// Holds a colour for the renderer's material; ForceUpdate writes it to the material.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class MaterialColorController : MonoBehaviour
{
	public Color color = Color.white;

	public void ForceUpdate()
	{
		GetComponent<Renderer>().material.SetColor(Causality.ShaderPropertyDefs.k_Color, color);
	}
}
