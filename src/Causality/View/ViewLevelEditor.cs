/*
 * Runs the level editor screen, turning pointer input each frame into camera moves or edits of the
 * tile manager held by LevelEditorController. While the pointer is held, Move and Edit modes pan
 * the camera and AddTile mode paints tiles cell by cell. On release, a tap on one cell acts
 * according to the toolbar mode. Connection mode builds a path over several taps, keeps its state
 * in fields and shows choices as grid markers. After each edit the affected display is redrawn
 * through LevelRenderer, and a loaded or new level resets camera, theme and toolbar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UView;
using DG.Tweening;
using Causality.Game;
using Causality.Model;
using Causality.Model.Data;
using Causality.Game.Elements;
using Causality.Game.Display;
using Causality.View.Components;

namespace Causality.View
{
	public sealed class ViewLevelEditor : AbstractView
	{
		public SceneComponents sceneComponents;
		[SerializeField] ComponentFloorGrid _prefabFloorGrid;
		[SerializeField] Transform _prefabCameraFocusPoint;

		private LevelMeshRenderer _floorRenderer;
		private ConnectionMeshRenderer _connectionRenderer;
		private ComponentFloorGrid _floorGrid;
		private Transform _cameraFocusPoint;

		private ComponentLevelEditorButtons _toolbar;
		private tk2dButton _buttonMenu;
		private tk2dButton _buttonTest;
		private tk2dButton _buttonCamera;
		private tk2dButton _buttonRotate;

		/// <summary>
		/// Gesture state: _mouseDown marks a press in progress, and _mouseBlocked marks a press
		/// that began on a button or the toolbar strip, which is ignored until release. The start
		/// and last cells decide on release whether the gesture was a tap.
		/// </summary>
		private bool _mouseDown;
		private bool _mouseBlocked;
		private Vector3 _mouseLast;
		private int _lastRow;
		private int _lastCol;
		private int _startRow;
		private int _startCol;

		/// <summary>
		/// Connection path in progress: its cells in order, with the source element's cell first.
		/// _nextPoints are the cells that may extend it, and a null _connectionStart means no path
		/// is being built.
		/// </summary>
		private List<Vector2> _connectionPoints;
		private List<Vector2> _nextPoints;
		private ElementTile _connectionStart;
		private ThemeVO _theme;

		public override void DestroyView ()
		{
			// Static events hold a reference to this view, so they are unsubscribed here to stop
			// handlers running on a destroyed view.
			LevelEditorController.EventLoaded -= HandleEventLoaded;
			LevelEditorController.EventNew -= HandleEventNew;
			_controller.EventHideComplete -= HandleEventHideComplete;

			base.DestroyView ();
		}

		protected override void OnCreate ()
		{
			// A fresh theme object, handed to ThemeMaterials in Clear and passed to every floor
			// update.
			_theme = ScriptableObject.CreateInstance<ThemeVO>();
			// Anchors and buttons are found by child name, so renaming a child in the prefab
			// breaks these lookups.
			Transform anchorUpleft = transform.FindChild ("Anchor (UpperLeft)").GetComponent<tk2dCameraAnchor> ().transform;
			Transform anchorUpRight = transform.FindChild ("Anchor (UpperRight)").GetComponent<tk2dCameraAnchor> ().transform;
			Transform anchorLowLeft = transform.FindChild ("Anchor (LowerLeft)").GetComponent<tk2dCameraAnchor> ().transform;
			((tk2dCameraAnchor)anchorUpleft.GetComponent ("tk2dCameraAnchor")).AnchorCamera = Camera.main;
			((tk2dCameraAnchor)anchorUpRight.GetComponent ("tk2dCameraAnchor")).AnchorCamera = Camera.main;
			((tk2dCameraAnchor)anchorLowLeft.GetComponent ("tk2dCameraAnchor")).AnchorCamera = Camera.main;
			_toolbar = anchorLowLeft.GetComponent<ComponentLevelEditorButtons> ();
			_buttonMenu = anchorUpleft.FindChild ("ButtonMenu").GetComponent<tk2dButton> ();
			_buttonCamera = anchorUpleft.FindChild ("ButtonCamera").GetComponent<tk2dButton> ();
			_buttonRotate = anchorUpleft.FindChild ("ButtonRotate").GetComponent<tk2dButton> ();
			_buttonTest = anchorUpRight.FindChild ("ButtonTest").GetComponent<tk2dButton> ();

			_buttonMenu.viewCamera = Camera.main;
			_buttonTest.viewCamera = Camera.main;
			_buttonCamera.viewCamera = Camera.main;
			_buttonRotate.viewCamera = Camera.main;

			_buttonMenu.ButtonPressedEvent += HandleMenuPressed;
			_buttonTest.ButtonPressedEvent += HandleTestPressed;
			_buttonCamera.ButtonPressedEvent += HandleEditorButton;
			_buttonRotate.ButtonPressedEvent += HandleEditorButton;

			_floorGrid = Instantiate(_prefabFloorGrid, transform);
			_cameraFocusPoint = Instantiate (_prefabCameraFocusPoint, transform);

			sceneComponents = UtilsGeneric.InstantiateFromResource<SceneComponents> (ResourceDefs.kPrefabsGame + "PrefabSceneComponents", transform, true);
			sceneComponents.Setup ();

			_floorRenderer = UtilsGeneric.InstantiateFromResource<LevelMeshRenderer> (ResourceDefs.kPrefabsGame + "PrefabLevelMeshRenderer", transform, true);
			_floorRenderer.transform.localPosition = new Vector3 (0, 0, 0);
			_floorRenderer.Setup();

			_connectionRenderer = UtilsGeneric.InstantiateFromResource<ConnectionMeshRenderer> (ResourceDefs.kPrefabsGame + "PrefabConnectionMeshRenderer", transform, true);
			_connectionRenderer.transform.localPosition = new Vector3 (0, 0, 0);
			_connectionRenderer.Setup();

			_connectionPoints = new List<Vector2>();

			LevelEditorController.EventLoaded += HandleEventLoaded;
			LevelEditorController.EventNew += HandleEventNew;
			_controller.EventHideComplete += HandleEventHideComplete;

			_toolbar.Setup (this, _controller);
		}

		protected override void OnShowStart (object data)
		{
			// Depth-only clearing while the editor shows; OnHideComplete sets SolidColor back.
			Camera.main.clearFlags = CameraClearFlags.Depth;
			LevelEditorController.SetContainer (transform);
			LevelEditorController.Reload ();

			Singleton<AnalyticsController>.instance.TrackScreen("LevelEditor");

			OnShowComplete();
		}

		protected override void OnShowComplete ()
		{
			base.OnShowComplete ();

			// With no level loaded, a remembered last file is reloaded. Failing that, a new level
			// is started unless the previous screen was the game view. With a level already loaded
			// nothing happens.
			if (PlayerPrefs.HasKey (ApplicationDefs.KEY_LAST_FILE) && !LevelEditorController.HasLevelLoaded) 
			{
				Debug.LogFormat("LOAD {0}", PlayerPrefs.GetString (ApplicationDefs.KEY_LAST_FILE));
				LevelEditorController.LoadFile (PlayerPrefs.GetString (ApplicationDefs.KEY_LAST_FILE), PlayerPrefs.GetString (ApplicationDefs.KEY_LAST_FILE_PATH));
			} 
			else if (!LevelEditorController.HasLevelLoaded && _controller.lastLocation != typeof(ViewGame))
			{
				LevelEditorController.New ();
			}
		}

		protected override void OnHideComplete ()
		{
			Camera.main.clearFlags = CameraClearFlags.SolidColor;
			base.OnHideComplete ();
		}

		private void Update ()
		{
			// Input is ignored while any overlay shows or the view is not active.
			if (_controller.showingOverlays.Length > 0 || state != ViewState.Active) { return; }

			_toolbar.UpdateScroll ();

			if (Input.GetMouseButton (0))
			{
				Vector3 mp = Input.touchCount > 0 ? (Vector3)(Input.GetTouch (0).position) : Input.mousePosition;

				// The block test runs only on the first frame of a press. Once blocked, the press
				// stays ignored until release.
				if (_mouseBlocked || (!_mouseDown && HitBlocked(mp)))
				{
					_mouseDown = false;
					_mouseBlocked = true;
					return;
				}

				bool wasMouseDown = _mouseDown;

				if (!_mouseDown)
				{
					_mouseDown = true;
					_mouseLast = mp;
					// Starting from int.MinValue makes the first frame count as entering a new
					// cell.
					_lastCol = int.MinValue;
					_lastRow = int.MinValue;
				}

				// The previous and current screen points are both projected into the scene. Their
				// difference is the pan step, and the current one gives the cell.
				var last = sceneComponents.GetCameraFocusPosition (_mouseLast);
				var cur = sceneComponents.GetCameraFocusPosition (mp);
				float hSpacing = 1f;
				// Cell c spans world coordinates from 2c-1 up to 2c+1, centred where
				// ComponentFloorGrid places markers. For example, x = 2.9 gives floor(3.9 / 2) =
				// 1, x = 3.0 gives 2 and x = -1.2 gives -1.
				int col = Mathf.FloorToInt((hSpacing + cur.x) / (hSpacing * 2));
				int row = Mathf.FloorToInt((hSpacing + cur.z) / (hSpacing * 2));
				// Positions beyond the edge map to the border cell, keeping cells within -25..25.
				col = Mathf.Clamp (col, -25, 25);
				row = Mathf.Clamp (row, -25, 25);

				// Edit mode pans as well; its action comes on release, when the pointer ends in
				// the cell where it started.
				if (_toolbar.mode == EditorMode.Move || _toolbar.mode == EditorMode.Edit)
				{
					var delta = cur - last;
					sceneComponents.MoveCamera (delta);
				}
				else if (col != _lastCol || row != _lastRow)
				{
					FloorTile lastTile = LevelEditorController.tileManager.GetTileAt (_lastCol, _lastRow);

					if (_toolbar.mode == EditorMode.AddTile)
					{
						FloorTile curTile = LevelEditorController.tileManager.AddTileAt (col, row);
						if (curTile != null)
						{
							// Links are set both ways, each tile pointing at the other in opposite
							// directions, and only when GetDirection returns a direction.
							if (lastTile != null)
							{
								var dir = LevelEditorController.tileManager.GetDirection (_lastCol, _lastRow, col, row);
								if (dir != Direction.NotSet)
								{
									lastTile.SetNeighbourAt (dir, curTile);
									curTile.SetNeighbourAt (GameDefs.GetOppositeDirection (dir), lastTile);
								}
							}

							LevelRenderer.UpdateFloor (_floorRenderer, LevelEditorController.tileManager, _theme);
							LevelRenderer.UpdateElementDisplays (LevelEditorController.tileManager, LevelEditorController.currentTimeSlot);
						}
					}
				}

				if (!wasMouseDown)
				{
					_startCol = col;
					_startRow = row;
				}

				_lastCol = col;
				_lastRow = row;
				_mouseLast = mp;
			}
			else
			{
				// A release counts as a tap when the last cell equals the start cell, even after a
				// drag away and back. Press at (3,4), drag to (4,4), return to (3,4) and release,
				// and (3,4) is tapped.
				if (_mouseDown && _startCol == _lastCol && _startRow == _lastRow)
				{
					if (_toolbar.mode == EditorMode.Edit)
					{
						ElementTile et = LevelEditorController.tileManager.GetElementAt(_startCol, _startRow);
						if (et != null && et.vo.HasEditableProperties)
						{
							OpenOverlay<OverlayLevelEditorProperties>(et, null);
						}
					}
					else if (_toolbar.mode == EditorMode.CameraPoint)
					{
						LevelEditorController.SetCameraFocusPoint(new Vector2 (_startCol, _startRow));
						_cameraFocusPoint.position = GameDefs.GetWorldPosition (_startCol, _startRow);
					}
					else if (_toolbar.mode == EditorMode.Element)
					{
						// Elements are placed only on an existing floor tile, using the element of
						// the toolbar's selected button.
						FloorTile ft = LevelEditorController.tileManager.GetTileAt(_startCol, _startRow);
						if (ft != null)
						{
							ElementVO evo = _toolbar.selected.element;

							LevelEditorController.tileManager.AddElementAt (evo, transform, _startCol, _startRow);
							LevelRenderer.UpdateElementDisplays(LevelEditorController.tileManager, LevelEditorController.currentTimeSlot);
							LevelRenderer.UpdateFloor(_floorRenderer, LevelEditorController.tileManager, _theme);
						}
					}
					else if (_toolbar.mode == EditorMode.Strut)
					{
						FloorTile ft = LevelEditorController.tileManager.GetTileAt(_startCol, _startRow);
						if (ft != null)
						{
							LevelEditorController.tileManager.AddStrutAt (_startCol, _startRow);
							LevelRenderer.UpdateFloor (_floorRenderer, LevelEditorController.tileManager, _theme);
						}
					}
					else if (_toolbar.mode == EditorMode.Connections)
					{
						ElementTile et = LevelEditorController.tileManager.GetElementAt(_startCol, _startRow);

						// With no source yet, a tap on an element with outgoing connections starts
						// the path. Every element that accepts incoming connections is marked red,
						// then the cells that may follow are marked green.
						if (_connectionStart == null)
						{
							if (et != null && et.vo.HasOutgoingConnections)
							{
								_connectionStart = et;
								_connectionPoints.Add(new Vector2 (_startCol, _startRow));
								_nextPoints = _connectionRenderer.GetNextPoints(_connectionPoints);
								HighlightConnections(true, false);
								// Green goes after red, and AddHighlight replaces a marker in the
								// same cell, so a reachable target shows green.
								_floorGrid.AddHighlights(_nextPoints, Color.green);
							}
						}
						else
						{
							Vector2 to = new Vector2 (_startCol, _startRow);

							// A tap on an allowed cell not yet in the path extends it. A tap on a
							// path cell is handled below, and any other tap is ignored.
							if (!_connectionPoints.Contains(to) && _nextPoints.Contains(to))
							{
								_connectionPoints.Add(to);
								_nextPoints = _connectionRenderer.GetNextPoints(_connectionPoints);
								HighlightConnections(true, false);
								_floorGrid.AddHighlights(_nextPoints, Color.green);

								// Reaching an element that accepts incoming connections completes
								// the path. The connection is stored with both element ids and all
								// cells, and its last argument is true only when the source is a
								// TeleportInElement.
								if (et != null && et.vo.HasIncomingConnections)
								{
									ConnectionVO cvo = new ConnectionVO(_connectionStart.id, et.id, _connectionPoints.ToArray(), _connectionStart.vo.type == typeof(TeleportInElement));
									LevelEditorController.tileManager.connections.Add(cvo);
									ResetConnections();
									_toolbar.SetEditorTool(null);
								}
							}
							else if (_connectionPoints.Contains(to))
							{
								int lastIndex = _connectionPoints.IndexOf(to);

								// Tapping the source cell cancels the path and marks possible
								// sources again. Tapping a later cell cuts the path back to just
								// before it, so with path [A, B, C, D] a tap on C leaves [A, B].
								if (lastIndex == 0)
								{
									ResetConnections();
									HighlightConnections(false, true);
								}
								else
								{
									for (int i = _connectionPoints.Count - 1; i >= lastIndex; i--)
									{
										_connectionPoints.RemoveAt(i);
									}

									_nextPoints = _connectionRenderer.GetNextPoints(_connectionPoints);
									HighlightConnections(true, false);
									_floorGrid.AddHighlights(_nextPoints, Color.green);
								}
							}
						}
					}
					else if (_toolbar.mode == EditorMode.RemoveTile)
					{
						// Removal takes the element first, then a bare tile, then a connection
						// through the cell, one per tap.
						if (LevelEditorController.tileManager.HasElementAt (_startCol, _startRow))
						{
							LevelEditorController.tileManager.RemoveElementAt (_startCol, _startRow);
							// Connections whose end element is gone are dropped.
							CheckConnections();
							LevelRenderer.UpdateFloor(_floorRenderer, LevelEditorController.tileManager, _theme);
							LevelRenderer.UpdateElementDisplays(LevelEditorController.tileManager, LevelEditorController.currentTimeSlot);
						}
						else if (LevelEditorController.tileManager.HasTileAt (_startCol, _startRow))
						{
							FloorTile ft = LevelEditorController.tileManager.RemoveTileAt (_startCol, _startRow);

							// Neighbour slots are indexed by Direction, so the neighbour at slot i
							// points back through the opposite direction, and that reference is
							// cleared.
							for (int i = 0, n = ft.neighbours.Length; i < n; i++)
							{
								FloorTile oft = ft.neighbours[i];
								if (oft != null)
								{
									oft.SetNeighbourAt (GameDefs.GetOppositeDirection ((Direction)i), null);
								}
							}

							LevelRenderer.UpdateFloor(_floorRenderer, LevelEditorController.tileManager, _theme);
							LevelRenderer.UpdateElementDisplays(LevelEditorController.tileManager, LevelEditorController.currentTimeSlot);
						}
						else
						{
							ConnectionVO vo = LevelEditorController.tileManager.GetConnectionAt (_startCol, _startRow);
							if (vo != null)
							{
								LevelEditorController.tileManager.connections.Remove (vo);
								LevelRenderer.UpdateConnections(_connectionRenderer, LevelEditorController.tileManager);
								_connectionRenderer.Remove(vo);
							}
						}
					}
				}

				_mouseDown = false;
				_mouseBlocked = false;
			}

			// An unfinished path is drawn every frame until it is completed or reset.
			if (_connectionPoints != null && _connectionPoints.Count > 0)
			{
				_connectionRenderer.DrawTemp(_connectionPoints);
			}
		}

		void CheckConnections()
		{
			bool removed = false;

			// Iterates backwards so removing a connection does not skip the next one. The
			// connection display is refreshed once, and only if something was removed.
			for (int i = LevelEditorController.tileManager.connections.Count - 1; i >= 0; i--)
			{
				ConnectionVO cvo = LevelEditorController.tileManager.connections[i];

				if (LevelEditorController.tileManager.GetElementForID (cvo.from) == null || LevelEditorController.tileManager.GetElementForID (cvo.to) == null)
				{
					LevelEditorController.tileManager.connections.Remove (cvo);
					removed = true;
					_connectionRenderer.Remove (cvo);
				}
			}

			if (removed)
			{
				LevelRenderer.UpdateConnections (_connectionRenderer, LevelEditorController.tileManager);
			}
		}

		/// <summary>
		/// Clears markers, path and source, then redraws stored connections. _nextPoints is left as
		/// is; it is read again only after a new source has set it.
		/// </summary>
		public void ResetConnections()
		{
			_floorGrid.ClearHighlights();
			_connectionPoints.Clear();
			_connectionStart = null;
			LevelRenderer.UpdateConnections(_connectionRenderer, LevelEditorController.tileManager);
		}

		/// <summary>
		/// Clears every marker first, then marks in red each element whose connection kind matches
		/// a requested flag.
		/// </summary>
		public void HighlightConnections(bool incoming, bool outgoing)
		{
			_floorGrid.ClearHighlights();

			for (int i = 0, n = LevelEditorController.tileManager.elements.Count; i < n; i++)
			{
				ElementTile et = LevelEditorController.tileManager.elements[i];
				if ((et.vo.HasIncomingConnections && incoming) || (et.vo.HasOutgoingConnections && outgoing))
				{
					_floorGrid.AddHighlight(et, Color.red);
				}
			}
		}

		bool HitBlocked(Vector3 mp)
		{
			// Unity screen y counts up from the bottom, so this reserves a bottom strip of 80
			// pixels times the display scale for the toolbar. At scale 2, presses below y = 160
			// are blocked.
			if (mp.y < 80f * Singleton<DisplayController>.instance.scale) { return true; }

			Ray ray = Camera.main.ScreenPointToRay(mp);
			RaycastHit raycastHit;

			// Otherwise a press is blocked when its ray hits the collider of any of the four
			// corner buttons.
			if (_buttonMenu.GetComponent<Collider>().Raycast(ray, out raycastHit, float.MaxValue) || 
				_buttonTest.GetComponent<Collider>().Raycast(ray, out raycastHit, float.MaxValue) || 
				_buttonCamera.GetComponent<Collider>().Raycast(ray, out raycastHit, float.MaxValue) || 
				_buttonRotate.GetComponent<Collider>().Raycast(ray, out raycastHit, float.MaxValue))
			{
				return true;
			}

			return false;
		}

		void HandleTestPressed (tk2dButton source)
		{
			if (_controller.showingOverlays.Length > 0) { return; }
			LevelEditorController.Test();
		}

		void HandleMenuPressed (tk2dButton source)
		{
			if (_controller.showingOverlays.Length > 0) { return; }
			OpenOverlay<OverlayLevelEditorMenu> ();
		}

		/// <summary>
		/// Shared reset for a new or loaded level: drops drawn connections, refreshes theme
		/// materials, redraws floor and connections, moves the focus marker and camera to the
		/// controller's focus point, and resets the toolbar.
		/// </summary>
		void Clear ()
		{
			_connectionRenderer.RemoveAll ();

			ThemeMaterials tm = Resources.Load<ThemeMaterials> ("Data/ThemeMaterials");
			tm.UpdateMaterials (_theme);

			LevelRenderer.UpdateFloor (_floorRenderer, LevelEditorController.tileManager, _theme);
			LevelRenderer.UpdateConnections(_connectionRenderer, LevelEditorController.tileManager);

			_cameraFocusPoint.position = GameDefs.GetWorldPosition ((int)LevelEditorController.cameraFocusPoint.x, (int)LevelEditorController.cameraFocusPoint.y);
			sceneComponents.ResetCamera (_cameraFocusPoint.position);
			_toolbar.Reset ();
		}

		void HandleEventNew ()
		{
			Clear ();
		}

		void HandleEventLoaded ()
		{
			Clear ();
			LevelRenderer.UpdateElementDisplays(LevelEditorController.tileManager, LevelEditorController.currentTimeSlot);
		}

		void HandleEventHideComplete (ViewController sender, Type view, ViewDisplayMode displayMode)
		{
			// Edits in the properties overlay can change elements and floor, so both are redrawn
			// when it closes.
			if (view == typeof(OverlayLevelEditorProperties))
			{
				LevelRenderer.UpdateElementDisplays(LevelEditorController.tileManager, LevelEditorController.currentTimeSlot);
				LevelRenderer.UpdateFloor (_floorRenderer, LevelEditorController.tileManager, _theme);
			}
		}

		void HandleEditorButton (tk2dButton source)
		{
			if (_controller.showingOverlays.Length > 0) { return; }

			if (source == _buttonCamera)
			{
				sceneComponents.ToggleCameraMode (!sceneComponents.flatCameraMode);
			}
			else if (source == _buttonRotate)
			{
				sceneComponents.RotateCamera (1);
			}
		}
	}
}
