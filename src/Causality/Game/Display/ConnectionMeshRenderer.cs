/*
 * Keeps a list of connection records and a display object for each one, then draws each display's
 * mesh every frame with a teleport or switch material and per-display shader values. Setup must
 * run before anything else, and Update does nothing until it has. UpdateDisplay feeds timeline
 * state into the displays. DrawTemp draws a green line through a path of grid points, and
 * BakeConnectionMeshes turns the current displays into child renderers.
 */
using System.Collections.Generic;
using Causality.Game.Display.Connections;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Model.Data;
using UnityEngine;
using UnityEngine.Rendering;

namespace Causality.Game.Display
{
	public sealed class ConnectionMeshRenderer : MonoBehaviour
	{
		public Material materialSwitch;
		public Material materialTeleport;
		public Material drawMaterial;
		public ConnectionMeshData[] meshData;
		
		private bool _isSetup;
		private Mesh _meshTemp;
		private MaterialPropertyBlock _materialProperties;
		/// <summary>
		/// _connections and _displays are parallel lists: the display at index i belongs to the
		/// connection at index i, so every add or remove touches both.
		/// </summary>
		private List<ConnectionVO> _connections;
		private List<AbstractConnectionDisplay> _displays;
		
		/// <summary>
		/// Eight neighbour offsets around a grid cell, diagonals included.
		/// </summary>
		private static Vector2[] CONNECTION_POINTS = new Vector2[]{
			new Vector2(1, 1), new Vector2(0, 1), new Vector2(-1, 1),
			new Vector2(1, 0), new Vector2(-1, 0),
			new Vector2(1, -1), new Vector2(0, -1), new Vector2(-1, -1)
		};
		
		public void Setup()
		{
			_meshTemp = new Mesh();
			_materialProperties = new MaterialPropertyBlock();
			_connections = new List<ConnectionVO>();
			_displays = new List<AbstractConnectionDisplay>();
			
			_isSetup = true;
		}
		
		public void Setup(GameEngine engine)
		{
			Setup();
			
			CreateConnections(engine.connections);
		}
		
		/// <summary>
		/// Removes the same index from both lists so they stay aligned; a connection that is not
		/// held is ignored.
		/// </summary>
		public void Remove(ConnectionVO connection)
		{
			var i = _connections.IndexOf(connection);
			if(i > -1)
			{
				_connections.RemoveAt(i);
				_displays.RemoveAt(i);
			}
		}
		
		public void RemoveAll()
		{
			_connections.Clear();
			_displays.Clear();
		}
		
		/// <summary>
		/// Returns the neighbours of the path's last point that are not already on the path. For
		/// the path (0,0),(1,1), the neighbour (0,0) is dropped, leaving seven points. An empty
		/// list fails on the index of -1.
		/// </summary>
		public List<Vector2> GetNextPoints(List<Vector2> points)
		{
			var last = points[points.Count-1];
			var create = new List<Vector2>();
			
			for(int i = 0, j = CONNECTION_POINTS.Length; i < j; i++)
			{
				var pt = last + CONNECTION_POINTS[i];
				if(!points.Contains(pt))
				{
					create.Add(pt);
				}
			}
			
			return create;
		}
		
		/// <summary>
		/// Returns the display of the first connection whose from matches the element's id, or null
		/// if there is none.
		/// </summary>
		public AbstractConnectionDisplay GetDisplay(AbstractConnectableElement element)
		{
			for(int i = 0, j = _connections.Count; i < j; i++)
			{
				var vo = _connections[i];
				if(element.id == vo.from)
				{
					return _displays[i];
				}
			}
			
			return null;
		}
		
		private void Update()
		{
			// Before Setup the lists and property block are null.
			if(!_isSetup) return;
			
			var layer = gameObject.layer;
			var matrix = transform.localToWorldMatrix;
			
			for(int i = 0, j = _connections.Count; i < j; i++)
			{
				var display = _displays[i];
				Material material = null;
				
				// The one property block is reused for every display, so it is cleared to keep the
				// previous display's values from carrying over.
				_materialProperties.Clear();
				
				if(display is TeleportConnectionDisplay)
				{
					material = materialTeleport;
					_materialProperties.SetFloat(ShaderPropertyDefs.k_Scroll, (display as TeleportConnectionDisplay).scrollAmount);
				}
				else
				{
					material = materialSwitch;
					_materialProperties.SetFloat(ShaderPropertyDefs.k_FillAmount, (display as SwitchConnectionDisplay).fillAmount);
					_materialProperties.SetFloat(ShaderPropertyDefs.k_FillBrightness, (display as SwitchConnectionDisplay).fillBrightness);
				}
				
				Graphics.DrawMesh(display.mesh, matrix, material, layer, null, 0, _materialProperties);
			}
		}
		
		public void UpdateDisplay(Timeslot current, Timeslot next, GameEngine engine, float delta, float totalDelta)
		{
			for(int i = 0, j = _connections.Count; i < j; i++)
			{
				var vo = _connections[i];
				var from = engine.currentTimeline.GetElementForID(vo.from) as AbstractConnectableElement;
				
				var display = _displays[i];
				
				if(from is TeleportInElement)
				{
					var timeline = engine.currentTimeline;
					var state = timeline.last.GetStateForElement(from) as TeleportInState;
					
					var jumpSlot = state.jumpSlot;
					// The stored slot is shifted down by one, so a stored 0 becomes -1, which
					// counts as not enabled.
					var enabledSlot = state.enabledSlot - 1;
					
					if(display.forceEnabled || (enabledSlot != -1 && timeline.depth > 0))
					{
						// Slots become fractions of the timeline span. With 11 slots, length is
						// 10, jumpSlot 3 gives start 0.3, stored enabledSlot 6 gives fill 0.5, and
						// the step is 0.1.
						var length = (float)(timeline.Count - 1);
						var start = jumpSlot / length;
						var fill = enabledSlot / length;
						
						display.UpdateState(true, start, fill, totalDelta, 1f / length);
					}
					else
					{
						display.UpdateState(false, 0, 0, totalDelta, 0);
					}
				}
				else
				{
					// Non-teleport elements hand over their states in the current and next
					// timeslots with the frame delta, so the display can move between them.
					var currentState = current.GetStateForElement(from) as EnabledState;
					var nextState = next.GetStateForElement(from) as EnabledState;
					
					display.UpdateState(currentState, nextState, delta, totalDelta);
				}
			}
		}
		
		/// <summary>
		/// Grid points are scaled by the tile size onto x and z at a fixed floor height. An empty
		/// list draws nothing.
		/// </summary>
		public void DrawTemp(List<Vector2> points)
		{
			if(points.Count > 0)
			{
				var i = 0;
				var j = points.Count;
				
				var vertices = new Vector3[j];
				var colors = new Color32[j];
				var indices = new int[j];
				
				for(; i < j; i++)
				{
					var point = points[i];
					
					vertices[i] = new Vector3(point.x * GameDefs.kTileSize, GameDefs.kFloorOffset, point.y * GameDefs.kTileSize);
					indices[i] = i;
					colors[i] = Color.green;
				}
				
				// The old data is cleared first, so the new vertex count may differ from the last
				// one.
				_meshTemp.Clear(false);
				
				_meshTemp.vertices = vertices;
				_meshTemp.colors32 = colors;
				_meshTemp.SetIndices(indices, MeshTopology.LineStrip, 0);
				
				Graphics.DrawMesh(_meshTemp, transform.localToWorldMatrix, drawMaterial, gameObject.layer);
			}
		}
		
		public void CreateConnections(List<ConnectionVO> connections)
		{
			for(int i = 0, j = connections.Count; i < j; i++)
			{
				var vo = connections[i];
				
				// Connections already held are skipped, so repeated calls add only new ones.
				if(!_connections.Contains(vo))
				{
					var display = vo.isTeleport ? new TeleportConnectionDisplay(vo, this) : new SwitchConnectionDisplay(vo, this) as AbstractConnectionDisplay;
					
					_connections.Add(vo);
					_displays.Add(display);
				}
			}
		}
		
		/// <summary>
		/// Searches linearly by hash. It returns null when nothing matches or when the search
		/// throws.
		/// </summary>
		public ConnectionMeshData GetMeshData(int hash)
		{
			try
			{
				for(int i = 0, j = meshData.Length; i < j; i++)
				{
					if(hash == meshData[i].hash)
					{
						return meshData[i];
					}
				}
			}catch{}
			
			return null;
		}
		
		public void BakeConnectionMeshes(Transform container)
		{
			for(int i = 0, j = _connections.Count; i < j; i++)
			{
				Material material = null;
				var display = _displays[i];
				
				if(display is TeleportConnectionDisplay)
				{
					material = materialTeleport;
				}
				else
				{
					material = materialSwitch;
				}
				
				// One child per display, at the container's origin and on this object's layer,
				// with shadows, probes and motion vectors turned off.
				var child = new GameObject("Connection" + i);
				child.transform.parent = container;
				child.transform.localPosition = GameDefs.vectorZero;
				child.layer = gameObject.layer;
				
				var filter = child.AddComponent<MeshFilter>();
				var renderer = child.AddComponent<MeshRenderer>();
				
				renderer.shadowCastingMode = ShadowCastingMode.Off;
				renderer.lightProbeUsage = LightProbeUsage.Off;
				renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
				renderer.receiveShadows = false;
				renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
				
				filter.mesh = display.mesh;
				renderer.material = material;
			}
		}
	}
}
