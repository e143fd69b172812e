/*
 * Draws a teleport connection as a flat ribbon along vo.points and moves a spark ball back along
 * it during a jump. The constructor builds the ribbon once, with two vertices per point and mitred
 * corners. The ball is created hidden under the renderer's transform. UpdateState sets a texture
 * scroll value and places, shows or hides the ball. Its particles are restarted through a
 * coroutine on the renderer each time the ball becomes visible.
 */
using UnityEngine;

using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Causality.Model.Data;
using Causality.Game.States;

namespace Causality.Game.Display.Connections
{
	public sealed class TeleportConnectionDisplay : AbstractConnectionDisplay
	{
		/// <summary>
		/// kWidth is the half width of the ribbon. kWidth2 is how far each edge line is extended
		/// past a corner so that the edges of neighbouring segments can cross.
		/// </summary>
		private const float kWidth = .25f;
		private const float kWidth2 = kWidth * 3f;

		public float scrollAmount { 
			get;
			private set;
		}

		private Transform _teleportBall;
		private ParticleSystem _teleportBallParticles;

		public TeleportConnectionDisplay(ConnectionVO vo, ConnectionMeshRenderer renderer) : base(vo, renderer)
		{
			this._teleportBall = UtilsGeneric.InstantiateFromResource(
				ResourceDefs.kPrefabsGameDisplay + "PrefabTeleportBallFX",
				renderer.transform, true);
			this._teleportBall.gameObject.SetActive(false);

			this._teleportBallParticles = this._teleportBall.Find("Particle System Sparks").GetComponent<ParticleSystem>();

			this.mesh = new Mesh();

			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();

			int count = vo.points.Length;
			int vertexIndex = 0;
			for (int i = 0; i < count; ++i)
			{
				Vector2 current = vo.points[i];
				Vector2 prev = (i - 1 < 0) ? current : vo.points[i-1];
				Vector2 next = (i + 1 >= count) ? current : vo.points[i+1];

				Vector3 pos = new Vector3(current.x * GameDefs.kTileSize, GameDefs.kConnectionOffset, current.y * GameDefs.kTileSize);
				Vector3 nextPos = new Vector3(next.x * GameDefs.kTileSize, GameDefs.kConnectionOffset, next.y * GameDefs.kTileSize);
				Vector3 prevPos = new Vector3(prev.x * GameDefs.kTileSize, GameDefs.kConnectionOffset, prev.y * GameDefs.kTileSize);

				float piOffset = Mathf.PI / 2f;
				// The first point has no incoming segment, so it uses angle 0 and its edge is set
				// from the outgoing normal; the last point's edge is set from the incoming one.
				float pointingAngle = i == 0 ? 0f : Mathf.Atan2(current.y - prev.y, current.x - prev.x);
				float angle = Mathf.Atan2(next.y - current.y, next.x - current.x);

				Vector3 tangent = new Vector3(Mathf.Cos(pointingAngle) * kWidth2, 0, Mathf.Sin(pointingAngle) * kWidth2);
				Vector3 nextTangent = new Vector3(Mathf.Cos(angle) * kWidth2, 0, Mathf.Sin(angle) * kWidth2);

				Vector3 normal = new Vector3(Mathf.Cos(pointingAngle + piOffset) * kWidth, 0, Mathf.Sin(pointingAngle + piOffset) * kWidth);
				Vector3 nextNormal = new Vector3(Mathf.Cos(angle + piOffset) * kWidth, 0, Mathf.Sin(angle + piOffset) * kWidth);

				Vector3 a = GameDefs.vectorZero;
				Vector3 b = GameDefs.vectorZero;

				// End points are simply offset sideways by kWidth.
				if (i == 0 || i == count - 1) {
					a = i == 0 ? pos + nextNormal : pos + normal;
					b = i == 0 ? pos - nextNormal : pos - normal;
				} else {
					// For an interior corner, the offset edge of the incoming segment and the
					// offset edge of the outgoing segment are intersected. If no intersection is
					// reported, the plain offset along the incoming normal is used.
					if (!UtilsMath.LineIntersection(
						prevPos + normal,  pos + tangent + normal,
						pos - nextTangent + nextNormal, nextPos + nextNormal,
						out a)) {
						a = pos + normal;
					}
					if (!UtilsMath.LineIntersection(
						prevPos - normal,  pos + tangent - normal,
						pos - nextTangent - nextNormal, nextPos - nextNormal,
						out b)) {
						b = pos - normal;
					}
				}

				// b (the minus-normal side) is stored first, so b sits at an even index and a at
				// the following odd index.
				vertices.Add(b);
				vertices.Add(a);

				// u grows by 0.1 per point whatever the point count. v is 0 on b and 1 on a.
				float x = i / 10f;
				uvs.Add(new Vector2(x, 0f));
				uvs.Add(new Vector2(x, 1f));

				vertexIndex += 2;

				// From the second point on, the previous pair (vertexIndex - 4 and - 3) and this
				// pair (- 2 and - 1) form a quad of two triangles.
				if (i > 0) {
					triangles.Add(vertexIndex - 4);
					triangles.Add(vertexIndex - 3);
					triangles.Add(vertexIndex - 2);
					triangles.Add(vertexIndex - 2);
					triangles.Add(vertexIndex - 3);
					triangles.Add(vertexIndex - 1);
				}
			}

			this.mesh.vertices = vertices.ToArray();
			this.mesh.triangles = triangles.ToArray();
			this.mesh.uv = uvs.ToArray();
		}

		public override void UpdateState(bool enabled, float jumpDelta, float enabledDelta, float totalDelta, float slotDelta)
		{
			// Scroll grows by five units per unit of totalDelta.
			this.scrollAmount = 5f * totalDelta;

			// Scalar runs from 1 at jumpDelta down to 0 at enabledDelta, so the ball travels from the
			// last point to the first.
			float scalar = 1f - UtilsMath.GetScalarBetween(totalDelta, jumpDelta, enabledDelta);
			int lastIndex = this.vo.points.Length - 1;
			// Example: with 5 points and scalar 0.6, 4 * 0.6 = 2.4, so the ball sits 40% of the
			// way from point 2 to point 3. At scalar 1 it sits on the last point.
			int currentIndex = Mathf.Clamp(Mathf.FloorToInt(lastIndex * scalar), 0, lastIndex);
			Vector2 a = this.vo.points[currentIndex];
			Vector2 b = (currentIndex + 1 > lastIndex) ? a : this.vo.points[currentIndex + 1];
			Vector2 c = Vector2.Lerp(a, b, lastIndex * scalar - currentIndex);

			// Remembers whether the ball was shown before this update, so particles restart only
			// when it turns visible.
			bool handleParticles = this._teleportBall.gameObject.activeInHierarchy;
			bool isVisible = scalar > 0f && scalar < 1f && enabled;
			// A NaN position hides the ball instead of moving it.
			if (!float.IsNaN(c.x)) {
				this._teleportBall.gameObject.SetActive(isVisible);
				this._teleportBall.localPosition = new Vector3(c.x * GameDefs.kTileSize, GameDefs.kConnectionOffset, c.y * GameDefs.kTileSize);
				if (isVisible && !handleParticles) {
					this.renderer.StartCoroutine(this.RoutineNudgeParticles());
				}
			} else {
				this._teleportBall.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Teleport connections ignore per-state enable transitions; all of their animation comes
		/// from the other overload.
		/// </summary>
		public override void UpdateState(EnabledState stateCurrent, EnabledState stateNext, float delta, float totalDelta)
		{
			
		}

		/// <summary>
		/// Moves the spark emitter aside and clears it, waits one frame, then plays it and its
		/// children and moves it back to the ball's centre.
		/// </summary>
		private IEnumerator RoutineNudgeParticles()
		{
			this._teleportBallParticles.transform.localPosition = new Vector3(.1f, 0, 0);
			this._teleportBallParticles.Clear();
			yield return null;
			this._teleportBallParticles.Play(true);
			this._teleportBallParticles.transform.localPosition = new Vector3(0, 0, 0);
		}
	}
}
