using UnityEngine;

namespace Causality.Game.Display
{
	/// <summary>
	/// Holds the floor mesh of a level; Setup gives it an empty mesh to build into.
	/// </summary>
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public sealed class LevelMeshRenderer : MonoBehaviour
	{
		public Mesh mesh { get; private set; }

		public void Setup()
		{
			mesh = new Mesh();
			GetComponent<MeshFilter>().mesh = mesh;
		}
	}
}
